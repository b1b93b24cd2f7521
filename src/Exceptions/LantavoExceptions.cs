using System;

namespace De.Lantavo.Exceptions
{
    /// <summary>
    /// Saving a sent file failed; the cause is the inner exception.
    /// </summary>
    public class LantavoFileUploadException : Exception
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="innerException">
        /// What made the upload fail.
        /// </param>
        public LantavoFileUploadException(Exception innerException)
            : base("The file upload failed.", innerException)
        {
        }
    }

    /// <summary>
    /// A user is already logged on elsewhere.
    /// </summary>
    public class LantavoConcurrentLogOnException : Exception
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        public LantavoConcurrentLogOnException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A requested operation failed.
    /// </summary>
    public class LantavoOperationFailedException : Exception
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        public LantavoOperationFailedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Reading or writing the storage failed.
    /// </summary>
    public class LantavoStorageException : Exception
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        public LantavoStorageException(string message)
            : base(message)
        {
        }
    }
}
