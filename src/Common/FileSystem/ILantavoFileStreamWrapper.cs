using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// An open file; disposing closes it.
    /// </summary>
    public interface ILantavoFileStreamWrapper : IDisposable
    {
        /// <summary>
        /// Read bytes from the current position.
        /// </summary>
        /// <returns>
        /// The number of bytes read; 0 at the end of the file.
        /// </returns>
        int Read(byte[] buffer, int offset, int count);

        /// <summary>
        /// Write bytes at the current position.
        /// </summary>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Set the length of the file.
        /// </summary>
        void SetLength(long value);
    }
}
