// Stand-in for Backtrace.Unity.Model: the client's settings (a ScriptableObject), reports with
// their stack frames, and the exception that carries a stack trace given as text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Backtrace.Unity.Types;
using UnityEngine;

namespace Backtrace.Unity.Model
{
    /// <summary>
    /// The client's settings, made with ScriptableObject.CreateInstance.
    /// </summary>
    public class BacktraceConfiguration : ScriptableObject
    {
        public string ServerUrl;
        public double Sampling;
        public int ReportPerMin;
        public bool HandleUnhandledExceptions;
        public bool CreateDatabase;
        public bool Enabled;
        public string DatabasePath;
        public bool SendUnhandledGameCrashesOnGameStartup;
        public uint NumberOfLogs;
        public DeduplicationStrategy DeduplicationStrategy;
        public bool PerformanceStatistics;
        public int MaxRecordCount;
    }

    /// <summary>
    /// One frame of a report's stack.
    /// </summary>
    public class BacktraceStackFrame
    {
        public BacktraceStackFrame(string functionName)
        {
            FunctionName = functionName;
        }

        /// <summary>
        /// The method, as "Namespace.Type.Method()".
        /// </summary>
        public string FunctionName { get; }
    }

    /// <summary>
    /// An unhandled exception known only by its message and stack trace text.
    /// </summary>
    public class BacktraceUnhandledException : Exception
    {
        private readonly string stackTrace;

        public BacktraceUnhandledException(string message, string stackTrace) : base(message)
        {
            this.stackTrace = stackTrace;
        }

        public override string StackTrace => stackTrace;
    }

    /// <summary>
    /// A report of an exception or a message, with attributes and the stack it came from.
    /// </summary>
    public class BacktraceReport
    {
        public BacktraceReport(string message, Dictionary<string, string> attributes = null, List<string> attachmentPaths = null)
            : this(null, message, attributes, attachmentPaths)
        {
            DiagnosticStack = FromStackTrace(new StackTrace(1, false));
        }

        public BacktraceReport(Exception exception, Dictionary<string, string> attributes = null, List<string> attachmentPaths = null)
            : this(exception, exception.Message, attributes, attachmentPaths)
        {
            DiagnosticStack = exception is BacktraceUnhandledException
                ? FromText(exception.StackTrace)
                : FromStackTrace(new StackTrace(exception, false));
        }

        private BacktraceReport(Exception exception, string message, Dictionary<string, string> attributes, List<string> attachmentPaths)
        {
            Exception = exception;
            Message = message;
            Attributes = attributes != null ? new Dictionary<string, string>(attributes) : new Dictionary<string, string>();
        }

        public Exception Exception { get; }

        public string Message { get; }

        public Dictionary<string, string> Attributes { get; }

        public List<BacktraceStackFrame> DiagnosticStack { get; }

        private static List<BacktraceStackFrame> FromStackTrace(StackTrace trace)
        {
            return trace.GetFrames()
                .Select(frame => frame.GetMethod())
                .Where(method => method != null)
                .Select(method => new BacktraceStackFrame($"{method.DeclaringType?.FullName}.{method.Name}()"))
                .ToList();
        }

        /// <summary>
        /// Reads lines such as "at A.B.C () [0x0001] in file:12" as frame "A.B.C()".
        /// </summary>
        private static List<BacktraceStackFrame> FromText(string trace)
        {
            if (string.IsNullOrEmpty(trace))
            {
                return new List<BacktraceStackFrame>();
            }

            return trace.Split('\n')
                .Select(line => line.Trim())
                .Where(line => line.Length > 0)
                .Select(line =>
                {
                    if (line.StartsWith("at "))
                    {
                        line = line.Substring(3);
                    }

                    int end = line.IndexOf(" in ", StringComparison.Ordinal);
                    if (end < 0)
                    {
                        end = line.IndexOf(" [0x", StringComparison.Ordinal);
                    }

                    string function = end >= 0 ? line.Substring(0, end) : line;
                    int call = function.IndexOf('(');
                    return new BacktraceStackFrame(call >= 0 ? function.Substring(0, call).TrimEnd() + "()" : function);
                })
                .ToList();
        }
    }
}
