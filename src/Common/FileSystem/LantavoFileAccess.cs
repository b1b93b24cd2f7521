using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// Access to an open file, numbered as <see cref="System.IO.FileAccess"/>.
    /// </summary>
    public enum LantavoFileAccess
    {
        /// <summary>
        /// Read from the file.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Write to the file.
        /// </summary>
        Write = 2
    }
}
