using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// A local file.
    /// </summary>
    public interface ILantavoFileInfo : ILantavoFileInfoBasic
    {
        /// <summary>
        /// Open the file.
        /// </summary>
        /// <param name="mode">
        /// How to open or create it.
        /// </param>
        /// <param name="access">
        /// Read or write.
        /// </param>
        /// <param name="share">
        /// What others may do with the open file.
        /// </param>
        /// <returns>
        /// The open file.
        /// </returns>
        ILantavoFileStreamWrapper Open(LantavoFileMode mode, LantavoFileAccess access, LantavoFileShare share);

        /// <summary>
        /// Delete the file.
        /// </summary>
        void Delete();
    }
}
