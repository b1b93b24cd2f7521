/*
 * Copies the files named on the command line into a folder by joining a sending and a receiving
 * file transfer assistant in one process. The proxy's callbacks forward each call straight to the
 * receiver's matching handler. When a file is announced, the callback also answers the sender that
 * the file is needed. Main waits for one ended event per file. It exits with 2 on bad usage, 1 on
 * missing paths or any canceled file, and 0 otherwise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common.Example
{
    /// <summary>
    /// Copies files into a folder through two file transfer assistants joined in this process:
    /// <c>dotnet run --project example -- FILE... FOLDER</c>.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 64*1024 = 65536 bytes, passed to both assistants.
        /// </summary>
        private const int PackageSize = 64*1024;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- FILE... FOLDER");
                return 2;
            }
            // The last argument is the folder and all others are files; the length check above
            // guarantees at least one file.
            string folder = args[args.Length - 1];
            string[] files = args.Take(args.Length - 1).ToArray();
            bool missing = false;
            // Every missing path is reported before exiting, not just the first.
            foreach (string path in files.Where(path => !File.Exists(path)))
            {
                Console.Error.WriteLine("File '{0}' does not exist.", path);
                missing = true;
            }
            if (!Directory.Exists(folder))
            {
                Console.Error.WriteLine("Folder '{0}' does not exist.", folder);
                missing = true;
            }
            if (missing)
                return 1;

            Trace.Listeners.Add(new ConsoleTraceListener());

            var fileSystemFactory = new LantavoFileSystemFactory();
            // Both are null until the using statements below assign them; the lambdas capture the
            // variables, not their values, so calls made after assignment reach the real
            // instances.
            LantavoFileTransferAssistant sender = null;
            LantavoFileTransferAssistant receiver = null;
            // The receiver's part: save each announced file into the folder, then reply that it is
            // needed.
            var fileReceiverProxy = new LantavoFileReceiverProxy(
                (receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption) =>
                {
                    // The target keeps only the announced name, so two files with the same name
                    // from different folders write the same target path.
                    receiver.HandleInitiateSaveFile(
                        interactionId, customId, Path.Combine(folder, fileInfoBasic.Name), fileInfoBasic.Length,
                        canceled => Console.WriteLine("Receiver finished '{0}', canceled: {1}.", fileInfoBasic.Name, canceled));
                    // Always replies true, so every announced file is to be sent.
                    sender.HandleProcessFileInteractionReply(interactionId, true);
                },
                (receiverId, interactionId, customId) => receiver.HandleBeginSaveFile(interactionId),
                (receiverId, interactionId, customId) => receiver.HandleEndSaveFile(interactionId),
                (receiverId, interactionId, customId) => receiver.HandleCancelSaveFile(interactionId),
                (receiverId, interactionId, customId, package) => receiver.HandleSaveFilePackage(interactionId, package));

            using (sender = new LantavoFileTransferAssistant(fileReceiverProxy, fileSystemFactory, PackageSize))
            using (receiver = new LantavoFileTransferAssistant(fileReceiverProxy, fileSystemFactory, PackageSize))
            using (var filesEnded = new CountdownEvent(files.Length))
            {
                // Incremented with Interlocked because the ended handler may run on a thread other
                // than Main's.
                int failures = 0;
                PrintEvents("Sender", sender.FileUploadSenderEvents);
                PrintEvents("Receiver", receiver.FileDownloadReceiverEvents);
                sender.FileUploadSenderEvents.FileTransferEnded += (s, e) =>
                {
                    if (e.Canceled)
                        Interlocked.Increment(ref failures);
                    filesEnded.Signal();
                };

                // One receiver ID is shared by all files.
                var receiverId = Guid.NewGuid();
                foreach (string path in files)
                {
                    sender.InitiateFileInteraction(
                        receiverId, null, LantavoInteractionCategory.None, fileSystemFactory.CreateFileInfo(path),
                        new LantavoFileDetectionOption(Guid.Empty, false), null);
                }
                // Returns once the ended event has fired files.Length times, e.g. 3 times for 3
                // files.
                filesEnded.Wait();
                // One canceled file out of three still gives exit code 1.
                return (failures == 0) ? 0 : 1;
            }
        }

        private static void PrintEvents(string side, ILantavoFileTransferEvents events)
        {
            // The side label tells sender and receiver lines apart, since both sides report the
            // same interaction IDs.
            events.FileTransferInitiated += (s, e) => Console.WriteLine("{0}: initiated {1}", side, e.InteractionId);
            events.FileTransferBegun += (s, e) => Console.WriteLine("{0}: begun {1}", side, e.InteractionId);
            events.FileTransferProgressChanged += (s, e) => Console.WriteLine("{0}: {1}% of {2}", side, e.ProgressPercentage, e.InteractionId);
            events.FileTransferEnded += (s, e) => Console.WriteLine(
                "{0}: ended {1}, canceled: {2}, exception: {3}", side, e.InteractionId, e.Canceled, e.Exception);
            events.TransferFinished += (s, e) => Console.WriteLine("{0}: finished", side);
        }
    }
}
