using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// What others may do with an open file, numbered as <see cref="System.IO.FileShare"/>.
    /// </summary>
    public enum LantavoFileShare
    {
        /// <summary>
        /// Others may not open the file.
        /// </summary>
        None = 0,

        /// <summary>
        /// Others may open the file for reading.
        /// </summary>
        Read = 1
    }
}
