using System;
using System.Text;
using NLog;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Exception text for logs, and invoking listeners so that a failing one cannot break the
    /// caller.
    /// </summary>
    public static class ExceptionUtils
    {
        /// <summary>
        /// Type, message and stack trace of the exception and of each inner exception, one after
        /// another; an aggregate lists every inner exception. Never throws.
        /// </summary>
        public static string StrictToString(this Exception e)
        {
            if (e == null)
            {
                return "null";
            }

            var sb = new StringBuilder();
            Append(sb, e, 0);
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, Exception e, int depth)
        {
            if (depth > 0)
            {
                sb.Append("\n---> ");
            }

            sb.Append(e.GetType().FullName).Append(": ").Append(e.Message);
            if (!string.IsNullOrEmpty(e.StackTrace))
            {
                sb.Append('\n').Append(e.StackTrace);
            }

            // Deeply nested chains are cut to keep the text bounded.
            if (depth >= 10)
            {
                return;
            }

            if (e is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    Append(sb, inner, depth + 1);
                }
            }
            else if (e.InnerException != null)
            {
                Append(sb, e.InnerException, depth + 1);
            }
        }

        /// <summary>
        /// Calls each live listener of the event with the arguments; an exception from one is
        /// logged (when a logger is given) and the rest are still called.
        /// </summary>
        public static void SafeInvoke<T>(WeakEvent<T> callback, object[] args, ILogger log = null) where T : Delegate
        {
            if (callback == null)
            {
                return;
            }

            foreach (var handler in callback.GetHandlers())
            {
                SafeInvoke(handler, args, log);
            }
        }

        public static void SafeInvoke<T>(WeakEvent<T> callback, params object[] args) where T : Delegate
        {
            SafeInvoke(callback, args, null);
        }

        /// <summary>
        /// Calls each method of the delegate's invocation list with the arguments; an exception
        /// from one is logged (when a logger is given) and the rest are still called.
        /// </summary>
        public static void SafeInvoke(Delegate callback, object[] args, ILogger log = null)
        {
            if (callback == null)
            {
                return;
            }

            foreach (var single in callback.GetInvocationList())
            {
                try
                {
                    single.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    var cause = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    log?.Error(cause, "Listener failed: " + cause.StrictToString());
                }
            }
        }
    }
}
