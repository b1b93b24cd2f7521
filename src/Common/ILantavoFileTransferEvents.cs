using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Events of file transfers.
    /// </summary>
    public interface ILantavoFileTransferEvents
    {
        /// <summary>
        /// Every queued transfer is done.
        /// </summary>
        event EventHandler<LantavoTransferFinishedEventArgs> TransferFinished;

        /// <summary>
        /// A file transfer has been set up.
        /// </summary>
        event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;

        /// <summary>
        /// The packages of a file are about to be transferred.
        /// </summary>
        event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;

        /// <summary>
        /// A file transfer has ended, completely or canceled.
        /// </summary>
        event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;

        /// <summary>
        /// A package of a file has been transferred.
        /// </summary>
        event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;
    }
}
