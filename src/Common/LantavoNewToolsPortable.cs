using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Small tools shared by all LANTAVO classes.
    /// </summary>
    public static class LantavoNewToolsPortable
    {
        #region Names and formats

        /// <summary>
        /// Get the name of the variable or member in an expression such as <c>() => x</c>.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the variable or member.
        /// </typeparam>
        /// <param name="memberExpression">
        /// A lambda that returns only the variable or member.
        /// </param>
        /// <returns>
        /// The name of the variable or member.
        /// </returns>
        public static string GetMemberName<T>(Expression<Func<T>> memberExpression)
        {
            if (memberExpression == null)
                throw new ArgumentNullException("memberExpression");

            // A captured local or parameter is a field of the closure, so both are member accesses.
            var body = memberExpression.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The expression must name a variable or member.", "memberExpression");
            return body.Member.Name;
        }

        /// <summary>
        /// Format an exception or trace message with the invariant culture.
        /// </summary>
        /// <param name="format">
        /// A composite format string.
        /// </param>
        /// <param name="args">
        /// The objects to format.
        /// </param>
        /// <returns>
        /// The formatted message.
        /// </returns>
        public static string ExceptionFormat(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        #endregion

        #region Events and tasks

        /// <summary>
        /// Raise an event if it has any handler.
        /// </summary>
        /// <typeparam name="TEventArgs">
        /// The type of the event data.
        /// </typeparam>
        /// <param name="handler">
        /// The event's handlers; null when there are none.
        /// </param>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        public static void Raise<TEventArgs>(EventHandler<TEventArgs> handler, object sender, TEventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Let a task run without waiting for it; an exception that ends it is observed and traced.
        /// </summary>
        /// <param name="task">
        /// The running task.
        /// </param>
        /// <param name="name">
        /// Names the task in the trace.
        /// </param>
        public static void WaitNot(this Task task, string name)
        {
            if (task == null)
                throw new ArgumentNullException(GetMemberName(() => task));

            task.ContinueWith(
                faultedTask => LantavoTracer.TraceException(faultedTask.Exception, "Thrown by task '{0}'.", name),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion
    }
}
