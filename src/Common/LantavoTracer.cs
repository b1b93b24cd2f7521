using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Writes LANTAVO trace lines to <see cref="System.Diagnostics.Trace"/>.
    /// </summary>
    public static class LantavoTracer
    {
        #region Trace

        /// <summary>
        /// Write one trace line naming a method on the call stack.
        /// </summary>
        /// <param name="skipFrames">
        /// Stack frames between the caller of this method and the method to name; 0 names the
        /// caller itself.
        /// </param>
        /// <param name="level">
        /// The level of the line.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trace(int skipFrames, LantavoTraceLevels level, string message)
        {
            // Frame 0 is this method, frame 1 its caller.
            var method = new StackFrame(skipFrames + 1).GetMethod();
            string methodName = (method == null)
                ? "?"
                : (method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name);
            System.Diagnostics.Trace.WriteLine(LantavoNewToolsPortable.ExceptionFormat(
                "{0} {1}: {2}", level, methodName, message));
        }

        /// <summary>
        /// Trace the course of work, naming the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceDebug(string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Debug, LantavoNewToolsPortable.ExceptionFormat(format, args));
        }

        /// <summary>
        /// Trace something unexpected that does not fail, naming the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceWarning(string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Warning, LantavoNewToolsPortable.ExceptionFormat(format, args));
        }

        /// <summary>
        /// Trace a failure, naming the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceError(string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Error, LantavoNewToolsPortable.ExceptionFormat(format, args));
        }

        /// <summary>
        /// Trace a state that the code rules out, as an error naming the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceThisCannotHappen(string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Error, "This cannot happen: " + LantavoNewToolsPortable.ExceptionFormat(format, args));
        }

        /// <summary>
        /// Trace a caught exception, as an error naming the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceException(Exception exception, string format, params object[] args)
        {
            Trace(1, LantavoTraceLevels.Error, LantavoNewToolsPortable.ExceptionFormat(
                "{0} {1}: {2}", LantavoNewToolsPortable.ExceptionFormat(format, args), exception.GetType().FullName, exception.Message));
        }

        #endregion
    }
}
