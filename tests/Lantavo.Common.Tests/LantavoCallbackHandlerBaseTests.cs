/*
 * Tests for LantavoCallbackHandlerBase.ForwardCallback: it passes a call to a handler interface on
 * the calling thread or a new one, returns the handler's result, and reports a null handler or a
 * null delegate with particular exceptions. ScanForwarder exposes the protected forwarding through
 * public methods whose names must appear in the messages.
 */
using System;
using System.Threading;

using De.Lantavo.Common;
using Xunit;

namespace De.Lantavo.Common.Tests
{
    public class LantavoCallbackHandlerBaseTests
    {
        public interface IScanHandler
        {
            int OnScan(string name);
        }

        private sealed class ScanHandler : IScanHandler
        {
            /// <summary>
            /// The event lets a test wait for a call that may arrive on another thread, and Name
            /// keeps the argument it was given.
            /// </summary>
            public readonly ManualResetEventSlim Called = new ManualResetEventSlim();
            public string Name;

            public int OnScan(string name)
            {
                Name = name;
                Called.Set();
                // Returning the length makes the forwarded result checkable: "page" gives 4.
                return name.Length;
            }
        }

        /// <summary>
        /// The method names OnScan and OnCount are expected in the NotImplementedException
        /// messages, so renaming them breaks the null-handler test.
        /// </summary>
        private sealed class ScanForwarder : LantavoCallbackHandlerBase
        {
            public void OnScan(IScanHandler handler, Action<IScanHandler> callMethod, bool inNewThread)
            {
                ForwardCallback(handler, callMethod, inNewThread);
            }

            public int OnCount(IScanHandler handler, Func<IScanHandler, int> callMethod)
            {
                return ForwardCallback(handler, callMethod);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ForwardCallback_ReachesHandler(bool inNewThread)
        {
            var handler = new ScanHandler();

            new ScanForwarder().OnScan(handler, h => h.OnScan("page"), inNewThread);

            // With inNewThread true the handler may run after OnScan returns, so the test waits up
            // to ten seconds instead of checking at once.
            Assert.True(handler.Called.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("page", handler.Name);
        }

        [Fact]
        public void ForwardCallback_WithReturn_ReturnsHandlerResult()
        {
            Assert.Equal(4, new ScanForwarder().OnCount(new ScanHandler(), h => h.OnScan("page")));
        }

        [Fact]
        public void ForwardCallback_NullHandler_ThrowsNotImplementedNamingHandlerTypeAndCaller()
        {
            var forwarder = new ScanForwarder();

            var exception = Assert.Throws<NotImplementedException>(() => forwarder.OnScan(null, h => h.OnScan("page"), false));
            Assert.Equal("Handler for IScanHandler is null when calling OnScan.", exception.Message);
            exception = Assert.Throws<NotImplementedException>(() => forwarder.OnCount(null, h => h.OnScan("page")));
            Assert.Equal("Handler for IScanHandler is null when calling OnCount.", exception.Message);
        }

        [Fact]
        public void ForwardCallback_NullDelegate_ThrowsArgumentNullBeforeHandlerCheck()
        {
            var forwarder = new ScanForwarder();

            // The handler is null here too, yet ArgumentNullException for callMethod is expected,
            // so the delegate must be checked before the handler.
            Assert.Equal("callMethod", Assert.Throws<ArgumentNullException>(() => forwarder.OnScan(null, null, true)).ParamName);
            Assert.Equal("callMethod", Assert.Throws<ArgumentNullException>(() => forwarder.OnCount(null, null)).ParamName);
        }
    }
}
