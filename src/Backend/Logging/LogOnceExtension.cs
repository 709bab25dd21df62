/*
 * Extension methods that let a log call happen only the first time a given combination of objects
 * is seen, either per signed-in user or per app installation. The objects are hashed, and the
 * shared LogOnceManager checks and records the hash. The logger is returned only on the first
 * sighting and null after that, so callers write logger.OncePerApp(...)?.Warn(...). The Warn and
 * Error helpers can fall back to debug logging for repeats.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Logging;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Logging
{
    public static class LogOnceExtension
    {
        /// <summary>
        /// Resolved from the IoC container when the class is first used, and settable afterwards;
        /// every method here goes through it.
        /// </summary>
        public static LogOnceManager Manager { get; set; } = IoC.Get<LogOnceManager>();

        private static ILogger OncePerUser(this ILogger logger, int hash)
        {
            // Per-user tracking treats every hash as already logged until LogOnceManager.SetUserId
            // has set a non-negative user id, so no logger is returned before that.
            return Manager.CheckAndAddLogPerUser(hash) ? logger : null;
        }

        [CanBeNull]
        public static ILogger OncePerUser(this ILogger logger, params object[] objects)
        {
            if (logger == null)
            {
                return null;
            }
            
            int? hash = Util.CountHash(objects);
            // When no hash can be computed, the logger is withheld.
            return hash.HasValue ? logger.OncePerUser(hash.Value) : null;
        }

        /// <summary>
        /// messageCreator runs only when a message is written: as a warning on the first sighting,
        /// and as debug on repeats only when debug is true. Otherwise nothing is built or logged.
        /// </summary>
        public static void WarnOncePerUserOrDebug(this ILogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects)
        {
            var onceLogger = log.OncePerUser(hashObjects);
            if (onceLogger != null)
            {
                onceLogger.Warn(e, messageCreator());
            }
            else if (debug)
            {
                log.Debug(e, messageCreator());
            }
        }

        public static void ClearUser()
        {
            Manager.ClearUserHashes();
        }
        
        private static ILogger OncePerApp(this ILogger logger, int hash)
        {
            return Manager.CheckAndAddLogPerApp(hash) ? logger : null;
        }

        [CanBeNull]
        public static ILogger OncePerApp(this ILogger logger, params object[] objects)
        {
            if (logger == null)
            {
                return null;
            }
            
            int? hash = Util.CountHash(objects);
            return hash.HasValue ? logger.OncePerApp(hash.Value) : null;
        }

        public static void WarnOncePerAppOrDebug(this ILogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects)
        {
            var onceLogger = log.OncePerApp(hashObjects);
            if (onceLogger != null)
            {
                onceLogger.Warn(e, messageCreator());
            }
            else if (debug)
            {
                log.Debug(e, messageCreator());
            }
        }

        public static void ErrorOncePerAppOrDebug(this ILogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects)
        {
            var onceLogger = log.OncePerApp(hashObjects);
            if (onceLogger != null)
            {
                onceLogger.Error(e, messageCreator());
            }
            else if (debug)
            {
                log.Debug(e, messageCreator());
            }
        }
        
        public static void ClearApp()
        {
            Manager.ClearAppHashes();
        }
    }
}
