using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Exceptions;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Receives file packages and writes them to local files.
    /// </summary>
    public sealed class LantavoFileReceiverWorker : ILantavoFileTransferEvents, IDisposable
    {
        #region Private fields

        private bool _disposed;

        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        /// <summary>
        /// One card per interaction ID, each owning an open target file from initiation until end
        /// or cancel.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoFileReceiverWorkerUploadCard> _uploadCatalog;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="fileSystemFactory">
        /// Create instances of local file representations.
        /// </param>
        public LantavoFileReceiverWorker(ILantavoFileSystemFactory fileSystemFactory)
        {
            if (fileSystemFactory == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileSystemFactory));

            _fileSystemFactory = fileSystemFactory;
            _uploadCatalog = new ConcurrentDictionary<Guid, LantavoFileReceiverWorkerUploadCard>();
        }

        #endregion

        #region Interface

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleInitiateSaveFile"/>
        /// </summary>
        public void HandleInitiateSaveFile(
            Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize,
            Action<bool> callbackFinishSaveFile)
        {
            // Every public handler checks disposal first, so calls after Dispose throw
            // ObjectDisposedException and are not wrapped as upload errors.
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // Set to null once the catalog owns the card; while it is not null, the finally block
            // disposes it, so a card that failed to open or was a duplicate never keeps a file
            // handle.
            LantavoFileReceiverWorkerUploadCard uploadCard = null;
            try
            {
                var targetFileInfo = _fileSystemFactory.CreateFileInfo(targetFilePath);
                uploadCard = new LantavoFileReceiverWorkerUploadCard(
                    interactionId, customId, targetFileInfo, sourceFileSize, callbackFinishSaveFile);
                // A duplicate ID is only warned about: the existing upload stays, the new card is
                // disposed, and no event or exception follows.
                if (TryAddUploadCard(uploadCard))
                {
                    LantavoTracer.TraceDebug("Opening file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                    // The card is already in the catalog when the file is opened; if opening fails
                    // the card is removed from the catalog again and disposed, so a later initiate
                    // with the same ID can retry.
                    uploadCard.OpenFile();
                    OnFileTransferInitiated(new LantavoFileTransferInitiatedEventArgs(
                        uploadCard.InteractionId, uploadCard.CustomId));
                    uploadCard = null; // saved for further use
                }
            }
            catch (Exception exception)
            {
                // A card that is still set here was added to the catalog; it must not stay there.
                if (uploadCard != null)
                    RemoveUploadCard(uploadCard);
                // Every failure, including a null target path or an open error, reaches the caller
                // as LantavoFileUploadException with the cause inside.
                throw new LantavoFileUploadException(exception);
            }
            finally
            {
                if (uploadCard != null)
                    uploadCard.Dispose();
            }
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleBeginSaveFile"/>
        /// </summary>
        public void HandleBeginSaveFile(Guid interactionId)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            try
            {
                // Begin only checks the card exists and raises an event; the file was already
                // opened on initiate.
                var uploadCard = GetUploadCard(interactionId);
                LantavoTracer.TraceDebug("Writing file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                OnFileTransferBegun(new LantavoFileTransferBegunEventArgs(
                    uploadCard.InteractionId, uploadCard.CustomId));
            }
            catch (Exception exception)
            {
                throw new LantavoFileUploadException(exception);
            }
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleEndSaveFile"/>
        /// </summary>
        public void HandleEndSaveFile(Guid interactionId)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // End and cancel share one path; only cancel deletes the written file.
            FinishSaveFile(interactionId, false);
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleCancelSaveFile"/>
        /// </summary>
        public void HandleCancelSaveFile(Guid interactionId)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            FinishSaveFile(interactionId, true);
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleSaveFilePackage"/>
        /// </summary>
        public void HandleSaveFilePackage(Guid interactionId, byte[] package)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            try
            {
                var uploadCard = GetUploadCard(interactionId);
                // Packages are appended in arrival order; the caller must send them in sequence
                // because no offset is passed.
                uploadCard.Write(package);

                // A declared size of zero or less leaves progress at 0 so there is no division by
                // zero.
                double progress = 0;
                if (uploadCard.SourceFileSize > 0)
                    progress = (double)uploadCard.WrittenFileSize/uploadCard.SourceFileSize;
                OnFileTransferProgressChanged(new LantavoFileTransferProgressChangedEventArgs(
                        uploadCard.InteractionId, uploadCard.CustomId, Convert.ToInt32(Math.Round(progress*100))));
            }
            catch (Exception exception)
            {
                throw new LantavoFileUploadException(exception);
            }
        }

        #endregion

        #region Callbacks

        private void FinishSaveFile(Guid interactionId, bool uploadCanceled)
        {
            try
            {
                var uploadCard = GetUploadCard(interactionId);

                LantavoTracer.TraceDebug("Closing file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                // The stream must be closed before deleting, because DeleteFile throws while the
                // file is still open.
                uploadCard.CloseFile();

                if (uploadCanceled)
                {
                    uploadCard.DeleteFile();
                    LantavoTracer.TraceDebug("Deleted file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                }
                else
                {
                    LantavoTracer.TraceDebug("Written file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                }

                // The card is disposed and removed before the callback and event run, so a handler
                // that starts a new save with the same ID is not refused as a duplicate.
                uploadCard.Dispose();
                RemoveUploadCard(uploadCard);

                // A failing callback is only traced so that the ended event is still raised.
                if (uploadCard.CallbackFinishSaveFile != null)
                {
                    try
                    {
                        uploadCard.CallbackFinishSaveFile(uploadCanceled);
                    }
                    catch (Exception exception)
                    {
                        LantavoTracer.TraceException(exception, "Thrown by the upload-finished-callback.");
                    }
                }
                // The card is already disposed here; only its stored IDs are read, which do not
                // depend on the open file.
                OnFileTransferEnded(new LantavoFileTransferEndedEventArgs(
                    uploadCard.InteractionId, uploadCard.CustomId, uploadCanceled, null));
            }
            catch (Exception exception)
            {
                // If closing or deleting throws, the card stays in the catalog with its state
                // unchanged and no ended event is raised.
                throw new LantavoFileUploadException(exception);
            }
        }

        #endregion

        #region Catalog

        private bool TryAddUploadCard(LantavoFileReceiverWorkerUploadCard uploadCard)
        {
            if (!_uploadCatalog.TryAdd(uploadCard.InteractionId, uploadCard))
            {
                LantavoTracer.TraceWarning(
                    "Already upload belonging to file interaction with ID '{0}'.", uploadCard.InteractionId);
                return false;
            }
            return true;
        }

        private void RemoveUploadCard(LantavoFileReceiverWorkerUploadCard uploadCard)
        {
            LantavoFileReceiverWorkerUploadCard outUploadCard;
            // A missing entry is only warned about, so finishing does not fail when the card is
            // already gone.
            if (!_uploadCatalog.TryRemove(uploadCard.InteractionId, out outUploadCard))
            {
                LantavoTracer.TraceWarning(
                    "No upload belonging to file interaction with ID '{0}'.", uploadCard.InteractionId);
                return;
            }
            
            // Compares references: the removed card is expected to be the very one being finished.
            if (outUploadCard != uploadCard)
            {
                LantavoTracer.TraceThisCannotHappen(
                    "Wrong upload belonging to file interaction with ID '{0}'.", uploadCard.InteractionId);
            }
        }

        private LantavoFileReceiverWorkerUploadCard GetUploadCard(Guid interactionId)
        {
            LantavoFileReceiverWorkerUploadCard uploadCard;
            if (!_uploadCatalog.TryGetValue(interactionId, out uploadCard))
            {
                LantavoTracer.TraceError(
                    "No upload belonging to file interaction with ID '{0}'.", interactionId);
                // Turned into LantavoFileUploadException by the public callers' catch blocks.
                throw new KeyNotFoundException(LantavoNewToolsPortable.ExceptionFormat(
                    "No upload belonging to file interaction with ID '{0}'.", interactionId));
            }
            return uploadCard;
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

        private void OnFileTransferProgressChanged(int progressPercentage, Guid uploadId, Guid? customId)
        {
            OnFileTransferProgressChanged(new LantavoFileTransferProgressChangedEventArgs(uploadId, customId, progressPercentage));
        }
        
        #endregion

        #region Private types

        private sealed class LantavoFileReceiverWorkerUploadCard : IDisposable
        {
            #region Private fields

            private ILantavoFileInfo _targetFileInfo;
            private ILantavoFileStreamWrapper _targetFileStream;
            private bool _disposed;

            #endregion

            #region Constructor

            /// <summary>
            /// Create a new instance.
            /// </summary>
            /// <param name="interactionId">
            /// Uniquely identifies the card.
            /// </param>
            /// <param name="customId">
            /// External ID of the calling subobject.
            /// </param>
            /// <param name="targetFileInfo">
            /// The target file.
            /// </param>
            /// <param name="sourceFileSize">
            /// File size in bytes.
            /// </param>
            /// <param name="callbackFinishSaveFile">
            /// Called when the upload has finished; true when it has been canceled.
            /// </param>
            public LantavoFileReceiverWorkerUploadCard(
                Guid interactionId, Guid? customId,
                ILantavoFileInfo targetFileInfo, long sourceFileSize, Action<bool> callbackFinishSaveFile)
            {
                // The target file is required because every file operation and TargetFilePath go
                // through it.
                if (targetFileInfo == null)
                    throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => targetFileInfo));

                InteractionId = interactionId;
                _targetFileInfo = targetFileInfo;
                SourceFileSize = sourceFileSize;
                WrittenFileSize = 0;
                CallbackFinishSaveFile = callbackFinishSaveFile;
                CustomId = customId;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Uniquely identifies the file upload interaction (and the card).
            /// </summary>
            public Guid InteractionId { get; private set; }

            /// <summary />
            public Guid? CustomId { get; private set; }

            /// <summary>
            /// Size of source file when upload has been initiated (in bytes).
            /// </summary>
            public long SourceFileSize { get; private set; }

            /// <summary>
            /// Size of transferred file data (in bytes).
            /// </summary>
            public long WrittenFileSize { get; private set; }

            /// <summary>
            /// Called when the upload has finished; true when it has been canceled.
            /// </summary>
            public Action<bool> CallbackFinishSaveFile { get; private set; }

            /// <summary>
            /// Path of the file being written.
            /// </summary>
            public string TargetFilePath { get { return _targetFileInfo.FullPath; } }

            #endregion

            #region Interface

            /// <summary>
            /// Call before the first call to <see cref="Write(byte[])"/>.
            /// </summary>
            /// <exception cref="ObjectDisposedException">
            /// The instance has been disposed.
            /// </exception>
            /// <exception cref="System.IO.IOException">
            /// An I/O error occured.
            /// </exception>
            public void OpenFile()
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().FullName);

                if (_targetFileStream != null)
                    throw new InvalidOperationException("The target file is already open.");

                // Create mode overwrites an existing file, and share None keeps others from
                // opening it while packages are written.
                _targetFileStream = _targetFileInfo.Open(LantavoFileMode.Create, LantavoFileAccess.Write, LantavoFileShare.None);
                // The full length is set before any package is written, so on disk the file
                // already has its final size while it is still incomplete; with zero or an unknown
                // size the length may not match the data.
                _targetFileStream.SetLength(SourceFileSize);
            }

            /// <summary>
            /// Call after the last call to <see cref="Write(byte[])"/>.
            /// </summary>
            /// <exception cref="ObjectDisposedException">
            /// The instance has been disposed.
            /// </exception>
            /// <exception cref="System.IO.IOException">
            /// An I/O error occured.
            /// </exception>
            public void CloseFile()
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().FullName);

                // Closing twice throws, so end and cancel must not both finish the same card.
                if (_targetFileStream == null)
                    throw new InvalidOperationException("The target file is not open.");

                _targetFileStream.Dispose();
                _targetFileStream = null;
            }

            /// <summary>
            /// Call when an unfinished file should be deleted.
            /// </summary>
            /// <exception cref="ObjectDisposedException">
            /// The instance has been disposed.
            /// </exception>
            /// <exception cref="System.IO.IOException">
            /// An I/O error occured.
            /// </exception>
            public void DeleteFile()
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().FullName);

                // Delete is allowed only after CloseFile, which is the order FinishSaveFile
                // follows.
                if (_targetFileStream != null)
                    throw new InvalidOperationException("The target file is still open.");

                // Resets the count so progress and size reflect that nothing is kept.
                _targetFileInfo.Delete();
                WrittenFileSize = 0;
            }

            /// <summary>
            /// Append a file package.
            /// </summary>
            /// <param name="package">
            /// The next adjacent part of the file.
            /// </param>
            /// <exception cref="ObjectDisposedException">
            /// The instance has been disposed.
            /// </exception>
            public void Write(byte[] package)
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().FullName);
                if (_targetFileStream == null)
                    throw new InvalidOperationException("The target file is not open.");

                // A null package is ignored and counts as zero bytes, yet progress is still
                // reported for it.
                if (package != null)
                {
                    _targetFileStream.Write(package, 0, package.Length);
                    WrittenFileSize += package.Length;
                }
            }

            #endregion

            #region IDisposable

            /// <summary>
            /// Disposing closes an open stream without deleting the file, so an interrupted upload
            /// leaves a partial file behind.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!_disposed)
                {
                    if (disposing && _targetFileStream != null)
                    {
                        _targetFileStream.Dispose();
                        _targetFileStream = null;
                    }
                    _disposed = true;
                }
            }

            /// <summary>
            /// Called by <see cref="IDisposable.Dispose"/>, see there.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        #endregion

        #region Private fields

        private const string _partialIndicator = ".part";

        #endregion

        #region Dispose

        /// <summary>
        /// Dispose all managed and unmanaged resources.
        /// <para><see cref="System.IDisposable.Dispose"/></para>
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Open files are closed, not deleted, and no ended events or callbacks are raised for
            // uploads that were still running.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_uploadCatalog != null)
                    {
                        // Enumerating a ConcurrentDictionary does not throw if other threads
                        // change it, but cards added during disposal may be missed.
                        foreach (var entry in _uploadCatalog.Values)
                            if (entry != null)
                                entry.Dispose();
                        _uploadCatalog.Clear();
                    }
                }
                _disposed = true;
            }
        }

        /// <summary />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
