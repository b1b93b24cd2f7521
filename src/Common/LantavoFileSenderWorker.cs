using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Reads local files and sends them in packages to a receiver.
    /// </summary>
    public sealed class LantavoFileSenderWorker : ILantavoFileTransferEvents, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Read by the running upload after each package, so Dispose stops it.
        /// </summary>
        private volatile bool _disposed;

        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        private readonly ILantavoFileReceiverProxy _fileReceiverProxy;
        private readonly int _packageSize;

        /// <summary>
        /// Files waiting to be sent, and whether an upload runs; both only under the lock, so a
        /// file appended while the upload ends is either taken by it or by the next upload.
        /// </summary>
        private readonly Queue<LantavoFileSenderWorkerUploadCard> _uploadQueue;
        private readonly object _uploadLock = new object();
        private bool _uploading;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="fileSystemFactory">
        /// Create instances of local file representations.
        /// </param>
        /// <param name="fileReceiverProxy">
        /// Call file transfers on the receiver.
        /// </param>
        /// <param name="packageSize">
        /// Size of a single file package in byte.
        /// </param>
        public LantavoFileSenderWorker(ILantavoFileSystemFactory fileSystemFactory, ILantavoFileReceiverProxy fileReceiverProxy, int packageSize)
        {
            if (fileSystemFactory == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileSystemFactory));
            if (fileReceiverProxy == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileReceiverProxy));
            if (packageSize < 1)
                throw new ArgumentOutOfRangeException(LantavoNewToolsPortable.GetMemberName(() => packageSize));

            _fileSystemFactory = fileSystemFactory;
            _fileReceiverProxy = fileReceiverProxy;
            _packageSize = packageSize;
            _uploadQueue = new Queue<LantavoFileSenderWorkerUploadCard>();
        }

        #endregion

        #region Interface

        /// <summary>
        /// Queue a file for sending; <see cref="StartUploading"/> sends it.
        /// </summary>
        /// <param name="receiverId">
        /// Identifies the receiver.
        /// </param>
        /// <param name="interactionId">
        /// Uniquely identifies the file interaction.
        /// </param>
        /// <param name="customId">
        /// External ID of the calling subobject.
        /// </param>
        /// <param name="fileInfoBasic">
        /// The file to send.
        /// </param>
        public void AppendFile(Guid receiverId, Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            lock (_uploadLock)
                _uploadQueue.Enqueue(new LantavoFileSenderWorkerUploadCard(receiverId, interactionId, customId, fileInfoBasic));
            OnFileTransferInitiated(new LantavoFileTransferInitiatedEventArgs(interactionId, customId));
        }

        /// <summary>
        /// Send the queued files in the background, unless an upload is already running.
        /// </summary>
        public void StartUploading()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            lock (_uploadLock)
            {
                if (_uploading)
                    return;
                _uploading = true;
            }
            Task.Run(() => Upload()).WaitNot("LantavoFileSenderWorker.Upload");
        }

        #endregion

        #region Upload

        private void Upload()
        {
            while (true)
            {
                LantavoFileSenderWorkerUploadCard uploadCard;
                lock (_uploadLock)
                {
                    if (_disposed || _uploadQueue.Count == 0)
                    {
                        _uploading = false;
                        break;
                    }
                    uploadCard = _uploadQueue.Dequeue();
                }
                UploadFile(uploadCard);
            }

            if (!_disposed)
                OnTransferFinished(new LantavoTransferFinishedEventArgs());
        }

        private void UploadFile(LantavoFileSenderWorkerUploadCard uploadCard)
        {
            try
            {
                var sourceFileInfo = _fileSystemFactory.CreateFileInfo(uploadCard.FileInfoBasic.FullPath);
                using (var sourceFileStream = sourceFileInfo.Open(LantavoFileMode.Open, LantavoFileAccess.Read, LantavoFileShare.Read))
                {
                    LantavoTracer.TraceDebug("Sending file '{1}'. [ID '{0}']", uploadCard.InteractionId, sourceFileInfo.FullPath);
                    _fileReceiverProxy.CallBeginSaveFile(uploadCard.ReceiverId, uploadCard.InteractionId, uploadCard.CustomId);
                    OnFileTransferBegun(new LantavoFileTransferBegunEventArgs(uploadCard.InteractionId, uploadCard.CustomId));

                    long sourceFileSize = uploadCard.FileInfoBasic.Length;
                    long sentFileSize = 0;
                    while (true)
                    {
                        // Dispose stops the upload between packages; the source file is closed
                        // and the receiver is not told.
                        if (_disposed)
                            return;

                        var package = new byte[_packageSize];
                        int readSize = sourceFileStream.Read(package, 0, package.Length);
                        if (readSize == 0)
                            break;
                        if (readSize < package.Length)
                            Array.Resize(ref package, readSize);

                        _fileReceiverProxy.CallSaveFilePackage(uploadCard.ReceiverId, uploadCard.InteractionId, uploadCard.CustomId, package);
                        sentFileSize += readSize;

                        // Counted as the receiver counts it.
                        double progress = 0;
                        if (sourceFileSize > 0)
                            progress = (double)sentFileSize/sourceFileSize;
                        OnFileTransferProgressChanged(new LantavoFileTransferProgressChangedEventArgs(
                            uploadCard.InteractionId, uploadCard.CustomId, Convert.ToInt32(Math.Round(progress*100))));
                    }
                }

                _fileReceiverProxy.CallEndSaveFile(uploadCard.ReceiverId, uploadCard.InteractionId, uploadCard.CustomId);
                LantavoTracer.TraceDebug("Sent file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.FileInfoBasic.FullPath);
                OnFileTransferEnded(new LantavoFileTransferEndedEventArgs(
                    uploadCard.InteractionId, uploadCard.CustomId, false, null));
            }
            catch (Exception exception)
            {
                // The failed file is canceled on the receiver and reported; the next file is sent
                // anyway.
                LantavoTracer.TraceException(exception, "Sending failed. [ID '{0}']", uploadCard.InteractionId);
                try
                {
                    _fileReceiverProxy.CallCancelSaveFile(uploadCard.ReceiverId, uploadCard.InteractionId, uploadCard.CustomId);
                }
                catch (Exception cancelException)
                {
                    LantavoTracer.TraceException(cancelException, "Canceling failed. [ID '{0}']", uploadCard.InteractionId);
                }
                OnFileTransferEnded(new LantavoFileTransferEndedEventArgs(
                    uploadCard.InteractionId, uploadCard.CustomId, true, exception));
            }
        }

        #endregion

        #region ILantavoFileTransferEvents

        /// <summary />
        public event EventHandler<LantavoTransferFinishedEventArgs> TransferFinished;

        /// <summary />
        public event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;

        /// <summary />
        public event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;

        /// <summary />
        public event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;

        /// <summary />
        public event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;

        #endregion

        #region Raise events

        private void OnTransferFinished(LantavoTransferFinishedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(TransferFinished, this, e);
        }

        private void OnFileTransferBegun(LantavoFileTransferBegunEventArgs e)
        {
            LantavoNewToolsPortable.Raise(FileTransferBegun, this, e);
        }

        private void OnFileTransferInitiated(LantavoFileTransferInitiatedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(FileTransferInitiated, this, e);
        }

        private void OnFileTransferEnded(LantavoFileTransferEndedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(FileTransferEnded, this, e);
        }

        private void OnFileTransferProgressChanged(LantavoFileTransferProgressChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(FileTransferProgressChanged, this, e);
        }

        #endregion

        #region Private types

        private sealed class LantavoFileSenderWorkerUploadCard
        {
            /// <summary>Identifies the receiver.</summary>
            public Guid ReceiverId { get; private set; }

            /// <summary>Uniquely identifies the file interaction.</summary>
            public Guid InteractionId { get; private set; }

            /// <summary>External ID of the calling subobject.</summary>
            public Guid? CustomId { get; private set; }

            /// <summary>The file to send.</summary>
            public ILantavoFileInfoBasic FileInfoBasic { get; private set; }

            /// <summary />
            public LantavoFileSenderWorkerUploadCard(
                Guid receiverId, Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic)
            {
                ReceiverId = receiverId;
                InteractionId = interactionId;
                CustomId = customId;
                FileInfoBasic = fileInfoBasic;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Stop the running upload after its current package and drop the queued files.
        /// </summary>
        public void Dispose()
        {
            lock (_uploadLock)
            {
                _disposed = true;
                _uploadQueue.Clear();
            }
        }

        #endregion
    }
}
