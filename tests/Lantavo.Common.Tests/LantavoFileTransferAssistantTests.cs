/*
 * Runs two LantavoFileTransferAssistant instances in one process, a sender and a receiver joined
 * by a LantavoFileReceiverProxy whose delegates call the receiver's Handle methods directly. The
 * proxy's interaction delegate also answers the sender through HandleProcessFileInteractionReply.
 * The sender's events are recorded in order into one list, while the receiver's progress and its
 * finish callback are kept per interaction id. Tests wait on TransferFinished through a semaphore
 * before checking files and events, and each test class instance works in its own temporary
 * folder, deleted on Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using De.Lantavo.Common.FileSystem;
using De.Lantavo.Exceptions;
using Xunit;

namespace De.Lantavo.Common.Tests
{
    /// <summary>
    /// A sending and a receiving assistant joined by a proxy, as the example joins them.
    /// </summary>
    public sealed class LantavoFileTransferAssistantTests : IDisposable
    {
        /// <summary>
        /// With 1000-byte packages the 2500- and 3100-byte test files take three and four packages.
        /// </summary>
        private const int PackageSize = 1000;

        private readonly string _folder = Directory.CreateTempSubdirectory("lantavo-").FullName;
        private readonly LantavoFileSystemFactory _fileSystemFactory = new LantavoFileSystemFactory();
        private readonly LantavoFileTransferAssistant _sender;
        private readonly LantavoFileTransferAssistant _receiver;
        /// <summary>
        /// Read by the proxy's interaction delegate to decide whether the receiver is prepared and
        /// what reply the sender gets.
        /// </summary>
        private bool _transferNeeded = true;
        /// <summary>
        /// Holds the canceled flag that the receiver's finish callback got, keyed by interaction
        /// id.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, bool> _receiverFinished = new ConcurrentDictionary<Guid, bool>();
        private readonly ConcurrentDictionary<Guid, int> _receiverProgress = new ConcurrentDictionary<Guid, int>();
        /// <summary>
        /// Handlers may run on other threads, so entries are added only through Record under a lock
        /// on this list.
        /// </summary>
        private readonly List<(string Kind, Guid Id, LantavoFileTransferEndedEventArgs Ended, int Progress)> _senderEvents =
            new List<(string, Guid, LantavoFileTransferEndedEventArgs, int)>();
        /// <summary>
        /// Released once per TransferFinished and taken by WaitUntilSent.
        /// </summary>
        private readonly SemaphoreSlim _senderFinished = new SemaphoreSlim(0);

        public LantavoFileTransferAssistantTests()
        {
            // When a transfer is needed, the interaction delegate opens the target on the receiver
            // before it replies to the sender, so the receiver is set up before the reply.
            var fileReceiverProxy = new LantavoFileReceiverProxy(
                (receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption) =>
                {
                    if (_transferNeeded)
                        _receiver.HandleInitiateSaveFile(interactionId, customId, Target(fileInfoBasic.Name), fileInfoBasic.Length,
                            canceled => _receiverFinished[interactionId] = canceled);
                    _sender.HandleProcessFileInteractionReply(interactionId, _transferNeeded);
                },
                (receiverId, interactionId, customId) => _receiver.HandleBeginSaveFile(interactionId),
                (receiverId, interactionId, customId) => _receiver.HandleEndSaveFile(interactionId),
                (receiverId, interactionId, customId) => _receiver.HandleCancelSaveFile(interactionId),
                (receiverId, interactionId, customId, package) => _receiver.HandleSaveFilePackage(interactionId, package));
            // Both assistants share one proxy and factory; only the sender's upload events and the
            // receiver's download progress are observed.
            _sender = new LantavoFileTransferAssistant(fileReceiverProxy, _fileSystemFactory, PackageSize);
            _receiver = new LantavoFileTransferAssistant(fileReceiverProxy, _fileSystemFactory, PackageSize);

            var events = _sender.FileUploadSenderEvents;
            events.FileTransferInitiated += (s, e) => Record("initiated", e.InteractionId, null, 0);
            events.FileTransferBegun += (s, e) => Record("begun", e.InteractionId, null, 0);
            events.FileTransferProgressChanged += (s, e) => Record("progress", e.InteractionId, null, e.ProgressPercentage);
            events.FileTransferEnded += (s, e) => Record("ended", e.InteractionId, e, 0);
            // TransferFinished names no interaction, so it is recorded under Guid.Empty.
            events.TransferFinished += (s, e) =>
            {
                Record("finished", Guid.Empty, null, 0);
                _senderFinished.Release();
            };
            _receiver.FileDownloadReceiverEvents.FileTransferProgressChanged +=
                (s, e) => _receiverProgress[e.InteractionId] = e.ProgressPercentage;
        }

        public void Dispose()
        {
            _sender.Dispose();
            _receiver.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TwoFiles_ArriveByteForByte_WithSenderEventsInOrder()
        {
            var first = Send(Source("first.bin", 2500));
            var second = Send(Source("second.bin", 3100));
            // Returns once the second file's ended event has been followed by a TransferFinished.
            WaitUntilSent(second);

            Assert.Equal(File.ReadAllBytes(Source("first.bin")), File.ReadAllBytes(Target("first.bin")));
            Assert.Equal(File.ReadAllBytes(Source("second.bin")), File.ReadAllBytes(Target("second.bin")));
            foreach (var interactionId in new[] { first, second })
            {
                var events = _senderEvents.Where(e => e.Id == interactionId).ToList();
                // Each file's events must be initiated, begun, a rising run of progress ending at
                // 100, then ended; with three progress values the file has six events, and the
                // count check rules out anything else in between.
                Assert.Equal(new[] { "initiated", "begun" }, events.Take(2).Select(e => e.Kind));
                var progress = events.Skip(2).TakeWhile(e => e.Kind == "progress").Select(e => e.Progress).ToList();
                Assert.True(progress.Count > 2);
                Assert.Equal(progress.OrderBy(p => p), progress);
                Assert.Equal(100, progress.Last());
                Assert.Equal("ended", events.Last().Kind);
                Assert.Equal(3 + progress.Count, events.Count);
                Assert.False(events.Last().Ended.Canceled);
                Assert.Null(events.Last().Ended.Exception);
                Assert.Equal(100, _receiverProgress[interactionId]);
                // False means the receiver's finish callback reported completion, not
                // cancellation.
                Assert.False(_receiverFinished[interactionId]);
            }
            Assert.Equal("finished", _senderEvents.Last().Kind);
        }

        [Fact]
        public void Receiver_CancelDeletesPartialFile_UnknownPackageThrows()
        {
            var interactionId = Guid.NewGuid();
            bool? canceled = null;
            // Drives the receiver alone: 3000 bytes announced, only 1000 written before the
            // cancel.
            _receiver.HandleInitiateSaveFile(interactionId, null, Target("partial.bin"), 3000, c => canceled = c);
            _receiver.HandleBeginSaveFile(interactionId);
            _receiver.HandleSaveFilePackage(interactionId, new byte[1000]);

            _receiver.HandleCancelSaveFile(interactionId);

            Assert.False(File.Exists(Target("partial.bin")));
            Assert.True(canceled);
            // After the cancel the id is unknown, and the KeyNotFoundException comes wrapped in
            // LantavoFileUploadException.
            Assert.IsType<KeyNotFoundException>(Assert.Throws<LantavoFileUploadException>(
                () => _receiver.HandleSaveFilePackage(interactionId, new byte[1])).InnerException);
        }

        [Fact]
        public void Receiver_TargetThatCannotBeOpened_LeavesIdFreeForRetry()
        {
            var interactionId = Guid.NewGuid();
            // The folder "later" does not exist yet, so opening the target fails.
            var target = Path.Combine(_folder, "later", "retried.bin");
            Assert.Throws<LantavoFileUploadException>(
                () => _receiver.HandleInitiateSaveFile(interactionId, null, target, 3, null));

            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // The same id is accepted again, so the failed attempt left it unregistered; the
            // package is then written with no begin call.
            _receiver.HandleInitiateSaveFile(interactionId, null, target, 3, null);
            _receiver.HandleSaveFilePackage(interactionId, new byte[] { 1, 2, 3 });
            _receiver.HandleEndSaveFile(interactionId);

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(target));
        }

        [Fact]
        public void Sender_ReplyForUnknownOrAnsweredInteraction_ReturnsFalse()
        {
            var interactionId = Send(Source("answered.bin", 10));

            // The proxy's delegate has already replied during InitiateFileInteraction, so a second
            // reply returns false, as does one for an id never initiated.
            Assert.False(_sender.HandleProcessFileInteractionReply(interactionId, true));
            Assert.False(_sender.HandleProcessFileInteractionReply(Guid.NewGuid(), true));
            // Lets the transfer end before Dispose deletes the folder.
            WaitUntilSent(interactionId);
        }

        [Fact]
        public void Sender_ReplyTransferNotNeeded_SendsNothing()
        {
            _transferNeeded = false;
            var notNeeded = Send(Source("unneeded.bin", 10));
            // The needed file's TransferFinished marks a point by which any events of the unneeded
            // file would have been recorded.
            _transferNeeded = true;
            var needed = Send(Source("needed.bin", 10));
            WaitUntilSent(needed);

            Assert.DoesNotContain(_senderEvents, e => e.Id == notNeeded);
            Assert.False(File.Exists(Target("unneeded.bin")));
        }

        [Fact]
        public void Sender_MissingSourceFile_CancelsOnReceiverAndEndsWithException()
        {
            // The path is never written, so the file is announced with 2000 bytes but cannot be
            // read.
            var announced = new AnnouncedFile { FullPath = Source("missing.bin"), Name = "missing.bin", Length = 2000 };

            var interactionId = _sender.InitiateFileInteraction(Guid.NewGuid(), null, LantavoInteractionCategory.None, announced, null, null);
            WaitUntilSent(interactionId);

            var ended = _senderEvents.Single(e => e.Kind == "ended").Ended;
            Assert.True(ended.Canceled);
            Assert.IsType<FileNotFoundException>(ended.Exception);
            // True shows the sender canceled the transfer on the receiver after the read failed.
            Assert.True(_receiverFinished[interactionId]);
            Assert.False(File.Exists(Target("missing.bin")));
        }

        #region Helpers

        /// <summary>
        /// Lets a test announce a file that does not exist on disk.
        /// </summary>
        private sealed class AnnouncedFile : ILantavoFileInfoBasic
        {
            public string FullPath { get; set; }
            public string Name { get; set; }
            public long Length { get; set; }
        }

        private string Source(string name, int length)
        {
            var bytes = new byte[length];
            // Seeding with the length makes the contents repeatable for each size.
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(Source(name), bytes);
            return Source(name);
        }

        private string Source(string name)
        {
            // Sources live in a "source" subfolder, created on each call, while targets sit
            // directly in _folder, so a source and target of one name never share a path.
            return Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "source")).FullName, name);
        }

        private string Target(string name)
        {
            return Path.Combine(_folder, name);
        }

        private Guid Send(string path)
        {
            // Each send uses a fresh receiver id, custom id and detection option id.
            return _sender.InitiateFileInteraction(
                Guid.NewGuid(), Guid.NewGuid(), LantavoInteractionCategory.None, _fileSystemFactory.CreateFileInfo(path),
                new LantavoFileDetectionOption(Guid.NewGuid(), true), null);
        }

        private void Record(string kind, Guid interactionId, LantavoFileTransferEndedEventArgs ended, int progress)
        {
            lock (_senderEvents)
                _senderEvents.Add((kind, interactionId, ended, progress));
        }

        /// <summary>
        /// Wait for a TransferFinished that comes after the file has ended.
        /// </summary>
        private void WaitUntilSent(Guid interactionId)
        {
            // TransferFinished may come for an earlier file first, so the loop takes releases
            // until this id has ended; any wait longer than ten seconds fails the test.
            while (true)
            {
                Assert.True(_senderFinished.Wait(TimeSpan.FromSeconds(10)), "TransferFinished not raised.");
                lock (_senderEvents)
                    if (_senderEvents.Any(e => e.Kind == "ended" && e.Id == interactionId))
                        return;
            }
        }

        #endregion
    }
}
