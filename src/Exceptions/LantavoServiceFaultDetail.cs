using System;
using System.Runtime.Serialization;

using De.Lantavo.Common;

namespace De.Lantavo.Exceptions
{
    /// <summary>
    /// LANTAVO WCF exception detail.
    /// </summary>
    [DataContract]
    public class LantavoServiceFaultDetail
    {
        /// <summary>
        /// Full name of the exception type in .NET.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string TypeFullName { get; private set; }

        /// <summary>
        /// The exception message.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Message { get; private set; }

        /// <summary>
        /// Create a new instance from an exception.
        /// </summary>
        /// <param name="exception">
        /// The source exception.
        /// </param>
        public LantavoServiceFaultDetail(Exception exception)
        {
            // The base constructor runs before any derived constructor body, so this is the check
            // that actually fires for every subclass when null is passed.
            if (exception == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));

            // Only the message and the type name cross the wire; stack trace and inner exceptions
            // are dropped, so the client can rebuild only the kind and text of the fault.
            Message = exception.Message;
            // FullName includes the namespace, so a client can tell apart exception types with the
            // same short name.
            TypeFullName = exception.GetType().FullName;
        }
    }

    /// <summary>
    /// LANTAVO WCF exception with a <see cref="LantavoConcurrentLogOnException"/> detail.
    /// </summary>
    [DataContract]
    public class LantavoServiceConcurrentLogOnFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>
        /// Create a new instance from an exception.
        /// </summary>
        /// <param name="exception">
        /// The source exception.
        /// </param>
        public LantavoServiceConcurrentLogOnFaultDetail(LantavoConcurrentLogOnException exception)
            : base(exception)
        {
        }
    }

    /// <summary>
    /// LANTAVO WCF exception with an <see cref="LantavoOperationFailedException"/> detail.
    /// </summary>
    [DataContract]
    public class LantavoServiceOperationFailedFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>
        /// Create a new instance from an exception.
        /// </summary>
        /// <param name="exception">
        /// The source exception.
        /// </param>
        public LantavoServiceOperationFailedFaultDetail(LantavoOperationFailedException exception)
            : base(exception)
        {
        }
    }

    /// <summary>
    /// LANTAVO WCF exception with an <see cref="LantavoStorageException"/> detail.
    /// </summary>
    [DataContract]
    public class LantavoServiceStorageFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>
        /// Create a new instance from an exception.
        /// </summary>
        /// <param name="exception">
        /// The source exception.
        /// </param>
        public LantavoServiceStorageFaultDetail(LantavoStorageException exception)
            : base(exception)
        {
        }
    }

    /// <summary>
    /// LANTAVO WCF exception with an <see cref="ArgumentException"/> detail.
    /// </summary>
    [DataContract]
    public class LantavoServiceArgumentFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>
        /// The parameter name.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ParamName { get; private set; }

        /// <summary>
        /// Create a new instance from an exception.
        /// </summary>
        /// <param name="exception">
        /// The source exception.
        /// </param>
        public LantavoServiceArgumentFaultDetail(ArgumentException exception)
            : base(exception)
        {
            // Never reached with null, because the base constructor has already thrown for a null
            // exception.
            if (exception == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));

            // ParamName may be null if the exception was created without one, even though the
            // member is marked IsRequired.
            ParamName = exception.ParamName;
        }
    }

    /// <summary>
    /// LANTAVO WCF exception with an <see cref="ArgumentNullException"/> detail.
    /// </summary>
    [DataContract]
    public class LantavoServiceArgumentNullFaultDetail : LantavoServiceArgumentFaultDetail
    {
        /// <summary>
        /// Create a new instance from an exception.
        /// </summary>
        /// <param name="exception">
        /// The source exception.
        /// </param>
        public LantavoServiceArgumentNullFaultDetail(ArgumentNullException exception)
            : base(exception)
        {
        }
    }
}
