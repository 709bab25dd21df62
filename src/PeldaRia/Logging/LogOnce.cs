using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.Backend.Logging;
using ILogger = NLog.ILogger;

namespace PeldaRia.Logging
{
    /// <summary>
    /// Logger extensions that let a message through once per run: <c>Log.Once(a, b)?.Warn(...)</c>
    /// returns the logger the first time the objects' hash is seen in this process, and null
    /// afterwards (and when no objects are given).
    /// </summary>
    public static class LogOnce
    {
        private static readonly HashSet<int> Seen = new HashSet<int>();

        [CanBeNull]
        public static ILogger Once(this ILogger logger, params object[] objects)
        {
            if (logger == null)
            {
                return null;
            }

            int? hash = Util.CountHash(objects);
            if (!hash.HasValue)
            {
                return null;
            }

            lock (Seen)
            {
                return Seen.Add(hash.Value) ? logger : null;
            }
        }

        /// <summary>
        /// Warns the first time the hash objects are seen in this run; repeats are logged at debug
        /// level when debug is on. messageCreator runs only when something is logged.
        /// </summary>
        public static void WarnOnceOrDebug(this ILogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects)
        {
            var onceLogger = log.Once(hashObjects);
            if (onceLogger != null)
            {
                onceLogger.Warn(e, messageCreator());
            }
            else if (debug)
            {
                log.Debug(e, messageCreator());
            }
        }
    }
}
