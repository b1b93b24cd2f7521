using System;

using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Handle file interactions on a local machine: send files to a receiver and save the files
    /// sent to it.
    /// </summary>
    public interface ILantavoFileTransferAssistant
    {
        /// <summary>
        /// Announce a file to a receiver; the file is sent when the receiver replies that it needs
        /// it.
        /// </summary>
        /// <param name="receiverId">
        /// Identifies the receiver.
        /// </param>
        /// <param name="customId">
        /// External ID of the calling subobject.
        /// </param>
        /// <param name="interactionCategory">
        /// Selects probable dialogs.
        /// </param>
        /// <param name="fileInfoBasic">
        /// The file to send.
        /// </param>
        /// <param name="fileDetectionOption">
        /// Options for detecting the properties of the file; can be null.
        /// </param>
        /// <param name="handleInteractionId">
        /// Gets the custom ID and the new interaction ID before the receiver is called; can be null.
        /// </param>
        /// <returns>
        /// The new interaction ID.
        /// </returns>
        Guid InitiateFileInteraction(
            Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory,
            ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId);

        /// <summary>
        /// Handle the receiver's reply to an announced file.
        /// </summary>
        /// <param name="interactionId">
        /// The ID of the announced interaction.
        /// </param>
        /// <param name="transferNeeded">
        /// True when the receiver wants the file sent.
        /// </param>
        /// <returns>
        /// False when no announced interaction has the ID.
        /// </returns>
        bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

        /// <summary>
        /// Set up saving a sent file to a local file.
        /// </summary>
        /// <param name="interactionId">
        /// Uniquely identifies the file interaction.
        /// </param>
        /// <param name="customId">
        /// External ID of the calling subobject.
        /// </param>
        /// <param name="targetFilePath">
        /// Path of the local file to write.
        /// </param>
        /// <param name="sourceFileSize">
        /// Size of the sent file in bytes.
        /// </param>
        /// <param name="callbackFinishSaveFile">
        /// Called when saving has finished; true when it has been canceled. Can be null.
        /// </param>
        void HandleInitiateSaveFile(
            Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize,
            Action<bool> callbackFinishSaveFile);

        /// <summary>
        /// The packages of the file follow.
        /// </summary>
        void HandleBeginSaveFile(Guid interactionId);

        /// <summary>
        /// The file has been sent completely; close it.
        /// </summary>
        void HandleEndSaveFile(Guid interactionId);

        /// <summary>
        /// The file is not sent completely; close and delete it.
        /// </summary>
        void HandleCancelSaveFile(Guid interactionId);

        /// <summary>
        /// Append the next adjacent part of the file.
        /// </summary>
        void HandleSaveFilePackage(Guid interactionId, byte[] package);
    }
}
