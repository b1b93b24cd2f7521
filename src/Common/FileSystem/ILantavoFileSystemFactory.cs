using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// Create instances of local file representations.
    /// </summary>
    public interface ILantavoFileSystemFactory
    {
        /// <summary>
        /// Represent the file at a path; the file need not exist.
        /// </summary>
        /// <param name="path">
        /// Path of the file.
        /// </param>
        /// <returns>
        /// The file.
        /// </returns>
        ILantavoFileInfo CreateFileInfo(string path);
    }
}
