using System;
using System.IO;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// A file on the local file system, over <see cref="FileInfo"/>.
    /// </summary>
    public class LantavoFileInfo : ILantavoFileInfo
    {
        #region Private fields

        private readonly FileInfo _fileInfo;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="path">
        /// Path of the file; the file need not exist.
        /// </param>
        public LantavoFileInfo(string path)
        {
            _fileInfo = new FileInfo(path);
        }

        #endregion

        #region ILantavoFileInfo

        /// <summary />
        public string FullPath { get { return _fileInfo.FullName; } }

        /// <summary />
        public string Name { get { return _fileInfo.Name; } }

        /// <summary />
        public long Length { get { return _fileInfo.Length; } }

        /// <summary>
        /// <see cref="ILantavoFileInfo.Open"/>
        /// </summary>
        public ILantavoFileStreamWrapper Open(LantavoFileMode mode, LantavoFileAccess access, LantavoFileShare share)
        {
            return new LantavoFileStreamWrapper(_fileInfo.Open((FileMode)mode, (FileAccess)access, (FileShare)share));
        }

        /// <summary>
        /// <see cref="ILantavoFileInfo.Delete"/>
        /// </summary>
        public void Delete()
        {
            _fileInfo.Delete();
        }

        #endregion
    }
}
