using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// How to open a file, numbered as <see cref="System.IO.FileMode"/>.
    /// </summary>
    public enum LantavoFileMode
    {
        /// <summary>
        /// Create a new file; an existing one is overwritten.
        /// </summary>
        Create = 2,

        /// <summary>
        /// Open an existing file.
        /// </summary>
        Open = 3
    }
}
