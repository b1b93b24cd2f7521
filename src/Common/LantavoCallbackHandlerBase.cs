using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using De.Lantavo.Common;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Common functionality of LANTAVO callback handlers.
    /// </summary>
    public abstract class LantavoCallbackHandlerBase
    {
        #region Forward callback

        /// <summary>
        /// Forward a callback request to a given handler.
        /// </summary>
        /// <typeparam name="THandler">
        /// The type representing the next interface in the chain.
        /// </typeparam>
        /// <param name="handler">
        /// The new handler.
        /// </param>
        /// <param name="callMethod">
        /// Calls a method implemented by the new handler.
        /// </param>
        /// <param name="inNewThread">
        /// Perform callback in a new thread.
        /// </param>
        /// <param name="callerMemberName">
        /// The name of the calling method (auto-filled by the compiler).
        /// </param>
        protected virtual void ForwardCallback<THandler>(
            THandler handler, Action<THandler> callMethod, bool inNewThread, [CallerMemberName] string callerMemberName = null)
        {
            // Checked before the handler, so a missing delegate is reported as an argument error
            // rather than as a missing implementation.
            if (callMethod == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => callMethod));

            // A null handler means no next handler was set up in the chain for this callback; it
            // is traced and then turned into NotImplementedException naming the handler type and
            // the calling member.
            if (handler == null)
            {
                string message = ExceptionMessage<THandler>(callerMemberName);
                LantavoTracer.Trace(1, LantavoTraceLevels.Error, message);
                throw new NotImplementedException(message);
            }

            // In the new-thread path the caller does not wait, so exceptions thrown by the handler
            // do not reach the caller and the callback may still be running after this method
            // returns.
            if (inNewThread)
                Task.Run(() => { callMethod(handler); }).WaitNot("CallbackHandler.ForwardCallback");
            else
                callMethod(handler);
        }

        /// <summary>
        /// Forward a callback request to a given handler.
        /// </summary>
        /// <typeparam name="THandler">
        /// The type representing the next interface in the chain.
        /// </typeparam>
        /// <typeparam name="TReturn">
        /// The return type of the call.
        /// </typeparam>
        /// <param name="handler">
        /// The new handler.
        /// </param>
        /// <param name="callMethod">
        /// Calls a method implemented by the new handler.
        /// </param>
        /// <param name="callerMemberName">
        /// The name of the calling method (auto-filled by the compiler).
        /// </param>
        /// <returns>
        /// The value of the called method.
        /// </returns>
        protected static TReturn ForwardCallback<THandler, TReturn>(
            THandler handler, Func<THandler, TReturn> callMethod, [CallerMemberName] string callerMemberName = null)
        {
            // Same order of checks as the void overload, but this one is static, always runs
            // synchronously and returns the handler's result.
            if (callMethod == null)
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => callMethod));

            if (handler == null)
            {
                string message = ExceptionMessage<THandler>(callerMemberName);
                LantavoTracer.Trace(1, LantavoTraceLevels.Error, message);
                throw new NotImplementedException(message);
            }

            return callMethod(handler);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// For example, a THandler named IFoo called from OnScan gives "Handler for IFoo is null
        /// when calling OnScan."; callerMemberName can be null if a caller passes it explicitly.
        /// </summary>
        private static string ExceptionMessage<THandler>(string callerMemberName)
        {
            return LantavoNewToolsPortable.ExceptionFormat(
                "Handler for {0} is null when calling {1}.", typeof(THandler).Name, callerMemberName);
        }

        #endregion
    }
}
