/*
 * Coordinates both directions of a file transfer on one machine. For sending,
 * InitiateFileInteraction creates a card with a fresh interaction ID, stores it in a concurrent
 * catalog, reports the ID through the caller's callback, and asks the receiver proxy to start the
 * interaction. A later HandleProcessFileInteractionReply removes that card and, when a transfer is
 * needed, queues the file on the sender worker and starts uploading. For receiving, the save-file
 * handlers go straight to the receiver worker, which keeps its own catalog of open target files
 * and expects initiate, begin, packages, then end or cancel. Disposing disposes both workers.
 */
using System;
using System.Collections.Concurrent;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Handle file interactions on a local machine.
    /// </summary>
    public class LantavoFileTransferAssistant : ILantavoFileTransferAssistant, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Checked directly only by the two sending methods. The forwarding methods rely on the
        /// receiver worker's own check, which throws ObjectDisposedException naming the worker type
        /// once Dispose has run here.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The same proxy instance also goes to the sender worker, so initiate calls and upload
        /// calls take the same route to the receiver.
        /// </summary>
        private readonly ILantavoFileReceiverProxy _fileReceiverProxy;
        private readonly LantavoFileSenderWorker _fileSenderWorker;
        private readonly LantavoFileReceiverWorker _fileReceiverWorker;

        /// <summary>
        /// Keyed by interaction ID. An entry lives from InitiateFileInteraction until its reply is
        /// handled or the proxy call fails.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoFileTransferAssistantInteractionCard> _interactionCardCatalog;

        #endregion

        #region Interface

        /// <summary>
        /// To observe upload events.
        /// </summary>
        public ILantavoFileTransferEvents FileUploadSenderEvents
        {
            // Events come from the sender worker itself, so handlers attached here are attached to
            // that worker directly.
            get { return _fileSenderWorker; }
        }

        /// <summary>
        /// To observe download events.
        /// </summary>
        public ILantavoFileTransferEvents FileDownloadReceiverEvents
        {
            // The receiver worker raises initiated, begun, progress and ended events for incoming
            // saves. Progress is a whole percentage of the announced source size.
            get { return _fileReceiverWorker; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="fileReceiverProxy">
        /// Call file transfers on the receiver.
        /// </param>
        /// <param name="fileSystemFactory">
        /// Create files.
        /// </param>
        /// <param name="packageSize">
        /// Size of a single file package in byte.
        /// </param>
        public LantavoFileTransferAssistant(ILantavoFileReceiverProxy fileReceiverProxy, ILantavoFileSystemFactory fileSystemFactory, int packageSize)
        {
            // packageSize is not checked here; the sender worker receives it as given.
            if (fileReceiverProxy == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileReceiverProxy));
            if (fileSystemFactory == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileSystemFactory));

            // The proxy must be stored before the sender worker is built, because that worker is
            // handed the stored field. Both workers share the one file-system factory.
            _fileReceiverProxy = fileReceiverProxy;
            _fileSenderWorker = new LantavoFileSenderWorker(fileSystemFactory, _fileReceiverProxy, packageSize);
            _fileReceiverWorker = new LantavoFileReceiverWorker(fileSystemFactory);

            _interactionCardCatalog = new ConcurrentDictionary<Guid, LantavoFileTransferAssistantInteractionCard>();
        }

        #endregion

        #region Interface

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.InitiateFileInteraction"/>
        /// </summary>
        public Guid InitiateFileInteraction(
            Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory,
            ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
        {
            // The disposed check comes first, so a disposed instance throws
            // ObjectDisposedException even when fileInfoBasic is null.
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            if (fileInfoBasic == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => fileInfoBasic));

            // A null option yields DetectColor false and TemplateId null on the card. Either way,
            // the original option object, null or not, is what the proxy receives below.
            var interactionCard = (fileDetectionOption == null)
                ? new LantavoFileTransferAssistantInteractionCard(receiverId, customId, interactionCategory, fileInfoBasic, false, null)
                : new LantavoFileTransferAssistantInteractionCard(receiverId, customId, interactionCategory, fileInfoBasic, fileDetectionOption.DetectColor, fileDetectionOption.TemplateId);

            // TryAdd fails only if Guid.NewGuid repeats an ID still in the catalog. That case is
            // only traced and execution continues.
            if (!_interactionCardCatalog.TryAdd(interactionCard.InteractionId, interactionCard))
                LantavoTracer.TraceThisCannotHappen("Duplicate interaction ID {0}.", interactionCard.InteractionId);

            // Runs before the proxy call, so the caller already holds the pairing of customId and
            // interactionId when the receiver starts the interaction.
            if (handleInteractionId != null)
                handleInteractionId(interactionCard.CustomId, interactionCard.InteractionId);

            // The card is already in the catalog when this call runs; if the call throws, the card
            // is removed again, because no reply for its ID is to be expected.
            try
            {
                _fileReceiverProxy.CallInitiateFileInteraction(
                            interactionCard.ReceiverId,
                            interactionCard.InteractionId, interactionCard.CustomId, interactionCard.InteractionCategory,
                            interactionCard.FileInfoBasic,
                            fileDetectionOption);
            }
            catch
            {
                // No reply for this ID will arrive, so the card is removed. The removal result is
                // ignored and the bare throw keeps the original exception and its stack trace.
                LantavoFileTransferAssistantInteractionCard removedCard;
                _interactionCardCatalog.TryRemove(interactionCard.InteractionId, out removedCard);
                throw;
            }
            // The same ID that was passed to handleInteractionId.
            return interactionCard.InteractionId;
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleProcessFileInteractionReply"/>
        /// </summary>
        public bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded)
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // TryRemove makes each reply count once: a second reply for the same ID finds no card,
            // is traced as an error and returns false.
            LantavoFileTransferAssistantInteractionCard interactionCard;
            if (_interactionCardCatalog.TryRemove(interactionId, out interactionCard))
            {
                // When no transfer is needed, the card is simply dropped and the method still
                // returns true.
                if (transferNeeded)
                {
                    // The file is queued first, and uploading is started afterwards, so the new
                    // entry is present when the upload starts.
                    _fileSenderWorker.AppendFile(
                        interactionCard.ReceiverId,
                        interactionCard.InteractionId, interactionCard.CustomId, interactionCard.FileInfoBasic);
                    _fileSenderWorker.StartUploading();
                }
                return true;
            }
            LantavoTracer.TraceError("no InteractionCard for InteractionId {0}", interactionId);
            return false;
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleInitiateSaveFile"/>
        /// </summary>
        public void HandleInitiateSaveFile(
            Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize,
            Action<bool> callbackFinishSaveFile)
        {
            // Wrong-state and I/O failures come back from the worker as LantavoFileUploadException
            // with the cause inside. A disposed worker throws ObjectDisposedException before its
            // try block.
            _fileReceiverWorker.HandleInitiateSaveFile(interactionId, customId, targetFilePath, sourceFileSize, callbackFinishSaveFile);
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleBeginSaveFile"/>
        /// </summary>
        public void HandleBeginSaveFile(Guid interactionId)
        {
            _fileReceiverWorker.HandleBeginSaveFile(interactionId);
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleEndSaveFile"/>
        /// </summary>
        public void HandleEndSaveFile(Guid interactionId)
        {
            // Closes the target file and keeps it, removes the worker's card, calls the finish
            // callback with false, then raises the ended event.
            _fileReceiverWorker.HandleEndSaveFile(interactionId);
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleCancelSaveFile"/>
        /// </summary>
        public void HandleCancelSaveFile(Guid interactionId)
        {
            // Like ending, but the closed file is deleted and the callback gets true.
            _fileReceiverWorker.HandleCancelSaveFile(interactionId);
        }

        /// <summary>
        /// <see cref="ILantavoFileTransferAssistant.HandleSaveFilePackage"/>
        /// </summary>
        public void HandleSaveFilePackage(Guid interactionId, byte[] package)
        {
            // The worker appends the package and reports progress as the rounded share of the
            // source size: for example, 250 of 1000 bytes gives 25, and a source size of 0 always
            // gives 0.
            _fileReceiverWorker.HandleSaveFilePackage(interactionId, package);
        }

        #endregion

        #region Nested types

        /// <summary />
        private sealed class LantavoFileTransferAssistantInteractionCard
        {
            /// <summary>Identifies the receiver of the interaction.</summary>
            public Guid ReceiverId { get; private set; }

            /// <summary>Uniquely identifies the file interaction.</summary>
            public Guid InteractionId { get; private set; }

            /// <summary>External ID for calling subobject.</summary>
            public Guid? CustomId { get; private set; }

            /// <summary>Selects probable dialogs.</summary>
            public LantavoInteractionCategory InteractionCategory { get; private set; }

            /// <summary>The source file.</summary>
            public ILantavoFileInfoBasic FileInfoBasic { get; private set; }
            
            /// <summary>True to detect color pages.</summary>
            public bool DetectColor { get; private set; }

            /// <summary>The scan template ID.</summary>
            public Guid? TemplateId { get; private set; }

            /// <summary />
            public LantavoFileTransferAssistantInteractionCard(
                Guid receiverId, Guid? customId,
                LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic,
                bool detectColor, Guid? templateId)
            {
                ReceiverId = receiverId;
                // The only place an interaction ID is created, so callers get it from
                // InitiateFileInteraction's return value or from handleInteractionId.
                InteractionId = Guid.NewGuid();
                CustomId = customId;
                InteractionCategory = interactionCategory;
                FileInfoBasic = fileInfoBasic;

                TemplateId = templateId;
                DetectColor = detectColor;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// The sender worker is disposed before the receiver worker. The receiver worker disposes
        /// its upload cards, which closes any open target streams without deleting the files. A
        /// second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_fileSenderWorker != null)
                        _fileSenderWorker.Dispose();
                    if (_fileReceiverWorker != null)
                        _fileReceiverWorker.Dispose();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// <see cref="IDisposable.Dispose()"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
