using System;

using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Call file interactions on the receiver.
    /// </summary>
    public interface ILantavoFileReceiverProxy
    {
        /// <summary>
        /// Announce a file to the receiver, which replies whether it needs the file.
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
        /// <param name="interactionCategory">
        /// Selects probable dialogs.
        /// </param>
        /// <param name="fileInfoBasic">
        /// The announced file.
        /// </param>
        /// <param name="fileDetectionOption">
        /// Options for detecting the properties of the file; can be null.
        /// </param>
        void CallInitiateFileInteraction(
            Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory,
            ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        /// <summary>
        /// Tell the receiver that the packages of the file follow.
        /// </summary>
        void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

        /// <summary>
        /// Tell the receiver that the file has been sent completely.
        /// </summary>
        void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

        /// <summary>
        /// Tell the receiver that the file is not sent completely.
        /// </summary>
        void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId);

        /// <summary>
        /// Send the next adjacent part of the file.
        /// </summary>
        void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package);
    }
}
