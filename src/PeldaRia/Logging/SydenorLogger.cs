using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using NLog;

namespace PeldaRia.Logging
{
    /// <summary>
    /// Hands out NLog loggers named after the class that asks for them.
    /// </summary>
    public static class SydenorLogger
    {
        /// <summary>
        /// Returns the logger of the class whose code calls this method (a static field
        /// initializer gives its declaring class); compiler-generated nested classes of lambdas
        /// and async methods are traced back to the class that holds them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetLogger()
        {
            var method = new StackFrame(1, false).GetMethod();
            var type = method?.DeclaringType;
            while (type != null && type.DeclaringType != null && type.Name.IndexOf('<') >= 0)
            {
                type = type.DeclaringType;
            }

            return type == null ? LogManager.GetLogger("Default") : GetLogger(type);
        }

        public static Logger GetLogger(Type type)
        {
            return LogManager.GetLogger(LoggerName(type));
        }

        public static Logger GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        /// <summary>
        /// The full name of the type, with generic arguments left out (List`1 becomes List).
        /// </summary>
        private static string LoggerName(Type type)
        {
            var name = type.FullName ?? type.Name;
            var tick = name.IndexOf('`');
            return tick < 0 ? name : name.Substring(0, tick);
        }
    }
}
