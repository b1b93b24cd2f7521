using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Data of <see cref="ILantavoFileTransferEvents.FileTransferInitiated"/>.
    /// </summary>
    public class LantavoFileTransferInitiatedEventArgs : EventArgs
    {
        /// <summary>
        /// Uniquely identifies the file interaction.
        /// </summary>
        public Guid InteractionId { get; private set; }

        /// <summary>
        /// External ID of the calling subobject.
        /// </summary>
        public Guid? CustomId { get; private set; }

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public LantavoFileTransferInitiatedEventArgs(Guid interactionId, Guid? customId)
        {
            InteractionId = interactionId;
            CustomId = customId;
        }
    }

    /// <summary>
    /// Data of <see cref="ILantavoFileTransferEvents.FileTransferBegun"/>.
    /// </summary>
    public class LantavoFileTransferBegunEventArgs : EventArgs
    {
        /// <summary>
        /// Uniquely identifies the file interaction.
        /// </summary>
        public Guid InteractionId { get; private set; }

        /// <summary>
        /// External ID of the calling subobject.
        /// </summary>
        public Guid? CustomId { get; private set; }

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public LantavoFileTransferBegunEventArgs(Guid interactionId, Guid? customId)
        {
            InteractionId = interactionId;
            CustomId = customId;
        }
    }

    /// <summary>
    /// Data of <see cref="ILantavoFileTransferEvents.FileTransferProgressChanged"/>.
    /// </summary>
    public class LantavoFileTransferProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Uniquely identifies the file interaction.
        /// </summary>
        public Guid InteractionId { get; private set; }

        /// <summary>
        /// External ID of the calling subobject.
        /// </summary>
        public Guid? CustomId { get; private set; }

        /// <summary>
        /// Transferred part of the file in percent.
        /// </summary>
        public int ProgressPercentage { get; private set; }

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public LantavoFileTransferProgressChangedEventArgs(Guid interactionId, Guid? customId, int progressPercentage)
        {
            InteractionId = interactionId;
            CustomId = customId;
            ProgressPercentage = progressPercentage;
        }
    }

    /// <summary>
    /// Data of <see cref="ILantavoFileTransferEvents.FileTransferEnded"/>.
    /// </summary>
    public class LantavoFileTransferEndedEventArgs : EventArgs
    {
        /// <summary>
        /// Uniquely identifies the file interaction.
        /// </summary>
        public Guid InteractionId { get; private set; }

        /// <summary>
        /// External ID of the calling subobject.
        /// </summary>
        public Guid? CustomId { get; private set; }

        /// <summary>
        /// True when the transfer has been canceled.
        /// </summary>
        public bool Canceled { get; private set; }

        /// <summary>
        /// What ended the transfer; null when nothing failed.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public LantavoFileTransferEndedEventArgs(Guid interactionId, Guid? customId, bool canceled, Exception exception)
        {
            InteractionId = interactionId;
            CustomId = customId;
            Canceled = canceled;
            Exception = exception;
        }
    }

    /// <summary>
    /// Data of <see cref="ILantavoFileTransferEvents.TransferFinished"/>: every queued transfer is done.
    /// </summary>
    public class LantavoTransferFinishedEventArgs : EventArgs
    {
    }
}
