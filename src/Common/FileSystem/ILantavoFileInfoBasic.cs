using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// What a sender announces of its file.
    /// </summary>
    public interface ILantavoFileInfoBasic
    {
        /// <summary>
        /// Full path of the file.
        /// </summary>
        string FullPath { get; }

        /// <summary>
        /// Name of the file, without its folder.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Size of the file in bytes.
        /// </summary>
        long Length { get; }
    }
}
