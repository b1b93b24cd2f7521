using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// Creates representations of files on the local file system.
    /// </summary>
    public class LantavoFileSystemFactory : ILantavoFileSystemFactory
    {
        /// <summary>
        /// <see cref="ILantavoFileSystemFactory.CreateFileInfo"/>
        /// </summary>
        public ILantavoFileInfo CreateFileInfo(string path)
        {
            return new LantavoFileInfo(path);
        }
    }
}
