using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Levels of <see cref="LantavoTracer"/> lines.
    /// </summary>
    public enum LantavoTraceLevels
    {
        /// <summary>
        /// Something failed.
        /// </summary>
        Error,

        /// <summary>
        /// Something unexpected that does not fail.
        /// </summary>
        Warning,

        /// <summary>
        /// Course of work.
        /// </summary>
        Debug
    }
}
