/*
 * Turns five delegates, given at construction, into the ILantavoFileReceiverProxy calls, so
 * whoever builds the proxy decides how each file-interaction call reaches the receiver. Each Call
 * method hands its arguments unchanged to the matching delegate and returns nothing. Apart from
 * these delegates no state is kept, and no order of calls is checked here. Any exception thrown by
 * a delegate reaches the caller unchanged; LantavoFileTransferAssistant.InitiateFileInteraction
 * relies on this to drop its interaction card when the initiate call fails.
 */
using System;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Call file interactions on the receiver.
    /// </summary>
    public class LantavoFileReceiverProxy : ILantavoFileReceiverProxy
    {
        #region Private fields

        /// <summary>
        /// Set only in the constructor, after the null checks, so none of these delegates is null
        /// once an instance exists.
        /// </summary>
        private Action<Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption> _callInitiateFileInteraction;
        private Action<Guid, Guid, Guid?> _callBeginSaveFile;
        private Action<Guid, Guid, Guid?> _callEndSaveFile;
        private Action<Guid, Guid, Guid?> _callCancelSaveFile;
        private Action<Guid, Guid, Guid?, byte[]> _callSaveFilePackage;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="callInitiateFileInteraction">
        /// Implements <see cref="ILantavoFileReceiverProxy.CallInitiateFileInteraction"/>.
        /// </param>
        /// <param name="callBeginSaveFile">
        /// Implements <see cref="ILantavoFileReceiverProxy.CallBeginSaveFile"/>.
        /// </param>
        /// <param name="callEndSaveFile">
        /// Implements <see cref="ILantavoFileReceiverProxy.CallEndSaveFile"/>.
        /// </param>
        /// <param name="callCancelSaveFile">
        /// Implements <see cref="ILantavoFileReceiverProxy.CallCancelSaveFile"/>.
        /// </param>
        /// <param name="callSaveFilePackage">
        /// Implements <see cref="ILantavoFileReceiverProxy.CallSaveFilePackage"/>.
        /// </param>
        public LantavoFileReceiverProxy(
            Action<Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption> callInitiateFileInteraction,
            Action<Guid, Guid, Guid?> callBeginSaveFile,
            Action<Guid, Guid, Guid?> callEndSaveFile,
            Action<Guid, Guid, Guid?> callCancelSaveFile,
            Action<Guid, Guid, Guid?, byte[]> callSaveFilePackage)
        {
            // The checks run in parameter order, so the first null delegate names the parameter in
            // the ArgumentNullException. Because every delegate is checked, the Call methods below
            // need no null checks of their own.
            if (callInitiateFileInteraction == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => callInitiateFileInteraction));
            if (callBeginSaveFile == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => callBeginSaveFile));
            if (callEndSaveFile == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => callEndSaveFile));
            if (callCancelSaveFile == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => callCancelSaveFile));
            if (callSaveFilePackage == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => callSaveFilePackage));

            // The delegates are stored as given. Whatever state they capture is shared with their
            // creator.
            _callInitiateFileInteraction = callInitiateFileInteraction;
            _callBeginSaveFile = callBeginSaveFile;
            _callEndSaveFile = callEndSaveFile;
            _callCancelSaveFile = callCancelSaveFile;
            _callSaveFilePackage = callSaveFilePackage;
        }

        #endregion

        #region ILantavoFileReceiverProxy

        /// <summary>
        /// <see cref="ILantavoFileReceiverProxy.CallInitiateFileInteraction(Guid, Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic, LantavoFileDetectionOption)"/>
        /// </summary>
        public void CallInitiateFileInteraction(
            Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory,
            ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            // The file info and the detection option are forwarded as given, even when they are
            // null. Checking them is left to the caller or to the delegate.
            _callInitiateFileInteraction(receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
        }

        /// <summary>
        /// <see cref="ILantavoFileReceiverProxy.CallBeginSaveFile"/>
        /// </summary>
        public void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            // The three IDs pass through untouched. The receiver matches later calls for the same
            // transfer by interactionId.
            _callBeginSaveFile(receiverId, interactionId, customId);
        }

        /// <summary>
        /// <see cref="ILantavoFileReceiverProxy.CallEndSaveFile"/>
        /// </summary>
        public void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            // Only the delegate decides whether ending a save needs an earlier begin; this proxy
            // keeps no record of begun saves.
            _callEndSaveFile(receiverId, interactionId, customId);
        }

        /// <summary>
        /// <see cref="ILantavoFileReceiverProxy.CallCancelSaveFile"/>
        /// </summary>
        public void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            // Forwarded like the end call. Telling cancel apart from end depends on which delegate
            // was supplied for each.
            _callCancelSaveFile(receiverId, interactionId, customId);
        }

        /// <summary>
        /// <see cref="ILantavoFileReceiverProxy.CallSaveFilePackage(Guid, Guid, Guid?, byte[])"/>
        /// </summary>
        public void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package)
        {
            // The same array reference is passed on, with no size or null check here, so the
            // caller must not reuse the buffer while the delegate may still read it.
            _callSaveFilePackage(receiverId, interactionId, customId, package);
        }

        #endregion
    }
}
