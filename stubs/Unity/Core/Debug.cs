// Stand-in for the Unity engine: Debug, the engine's console log.
using System;

namespace UnityEngine
{
    /// <summary>Kinds of log message.</summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>Writes log messages to the console (warnings and errors to standard error) and raises Application.logMessageReceived.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", Environment.StackTrace);

        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", Environment.StackTrace);

        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", Environment.StackTrace);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);
        }

        private static void Write(LogType type, string condition, string stackTrace)
        {
            if (type == LogType.Log)
            {
                Console.Out.WriteLine(condition);
            }
            else
            {
                Console.Error.WriteLine(type + ": " + condition + (type == LogType.Exception ? Environment.NewLine + stackTrace : string.Empty));
            }
            Application.RaiseLogMessage(condition, stackTrace, type);
        }
    }

    /// <summary>Native crash reports kept from earlier runs: none are recorded here.</summary>
    public sealed class CrashReport
    {
        /// <summary>The text of the crash.</summary>
        public string text { get; }

        /// <summary>The latest report: null, as there is none.</summary>
        public static CrashReport lastReport => null;

        /// <summary>Deletes every kept report (there are none).</summary>
        public static void RemoveAll()
        {
        }
    }
}
