using System;
using System.IO;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// An open file on the local file system, over <see cref="FileStream"/>.
    /// </summary>
    public sealed class LantavoFileStreamWrapper : ILantavoFileStreamWrapper
    {
        #region Private fields

        private readonly FileStream _fileStream;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="fileStream">
        /// The open file; disposing this instance closes it.
        /// </param>
        public LantavoFileStreamWrapper(FileStream fileStream)
        {
            if (fileStream == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileStream));

            _fileStream = fileStream;
        }

        #endregion

        #region ILantavoFileStreamWrapper

        /// <summary>
        /// <see cref="ILantavoFileStreamWrapper.Read"/>
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            return _fileStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// <see cref="ILantavoFileStreamWrapper.Write"/>
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            _fileStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// <see cref="ILantavoFileStreamWrapper.SetLength"/>
        /// </summary>
        public void SetLength(long value)
        {
            _fileStream.SetLength(value);
        }

        /// <summary>
        /// Close the file.
        /// </summary>
        public void Dispose()
        {
            _fileStream.Dispose();
        }

        #endregion
    }
}
