/*
 * An NLog target that routes log events by level. Low levels go to the Unity console only. Higher
 * levels become Backtrace reports: each is trimmed of logging frames by LoggingExtension.CleanUp,
 * sent through the injected BacktraceClient and echoed as a Unity warning.
 */
using System;
using System.Collections.Generic;
using Backtrace.Unity;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using PeldaRia.Configurations;
using UnityEngine;

namespace Sydenor.Backend.Logging
{
    /// <summary>
    /// Registered under the NLog target name Backtrace; IUsesStackTrace lets it ask NLog for
    /// call-site data.
    /// </summary>
    [Target("Backtrace")]
    public class BacktraceTarget : TargetWithLayout, IUsesStackTrace
    {
        /// <summary>
        /// Level, logger name and message, followed by a newline and the full exception text only
        /// when an exception is attached.
        /// </summary>
        private const string LayoutDefault = "${level:uppercase=true} ${logger} - ${message}"
                                             + "${onexception:${newline}}${exception:toString}";

        private readonly BacktraceClient backtraceClient;
        
        private IBuildConfig buildConfig;
        
        public bool Disabled { get; set; }
        
        /// <summary>
        /// Both arguments are required; if either is null, ArgumentNullException is thrown.
        /// </summary>
        public BacktraceTarget(BacktraceClient client, IBuildConfig bconfig)
        {
            if (client == null || bconfig ==  null)
            {
                throw new ArgumentNullException();
            }
            
            backtraceClient = client;
            buildConfig = bconfig;
            Layout = LayoutDefault;
        }
        
        protected override void Write(LogEventInfo logEvent)
        {
            // When Disabled is set, events are dropped entirely, including the console output.
            if (Disabled)
            {
                return;
            }

            var message = Layout.Render(logEvent);
            
            // Trace events, and Debug events in debug builds, go only to the Unity console.
            if (buildConfig.IsDebug && logEvent.Level == LogLevel.Debug || logEvent.Level == LogLevel.Trace)
            {
                Debug.Log(message);
                return;
            }

            if (logEvent.Level == LogLevel.Info)
            {
                Debug.Log(message);
                return;
            }

            if (logEvent.Level == LogLevel.Warn)
            {
                Debug.LogWarning(message);
                return;
            }

            // Remaining levels, such as Error and Fatal, reach this point.
            Backtrace.Unity.Model.BacktraceReport report;
            
            // Messages starting with "TaskScheduler UnhandledException" are wrapped as a
            // BacktraceUnhandledException built from the message text and the exception's stack
            // trace.
            if (logEvent.Exception != null
                && logEvent.Message.StartsWith("TaskScheduler UnhandledException"))
            {
                var backtraceException = new Backtrace.Unity.Model.BacktraceUnhandledException(
                    logEvent.Message, logEvent.Exception.StackTrace);
                
                report = new Backtrace.Unity.Model.BacktraceReport(backtraceException, 
                                                                   null,
                                                                   null);
            }
            else
            {
                // Without an exception the rendered layout is reported as text; otherwise the
                // exception object itself is reported.
                report = logEvent.Exception == null 
                    ? new Backtrace.Unity.Model.BacktraceReport(message, null, null) 
                    : new Backtrace.Unity.Model.BacktraceReport(logEvent.Exception, null, null);
            }

            // Runs before Send so that frames from the logging path are not part of the sent
            // report.
            LoggingExtension.CleanUp(report.DiagnosticStack);
            backtraceClient.Send(report);
            Debug.LogWarning(message);
        }

        public StackTraceUsage StackTraceUsage
        {
            // Asks NLog to capture the call site and its class name for each event.
            get { return StackTraceUsage.WithCallSite | StackTraceUsage.WithCallSiteClassName; }
        }
    }
    
    public static class LoggingExtension
    {
        /// <summary>
        /// Removes every frame whose function name contains NLog or BacktraceTarget, then drops all
        /// frames after the first one ending in ".MoveNext()". Example: [Foo.Bar(),
        /// Task.MoveNext(), X(), Y()] becomes [Foo.Bar(), Task.MoveNext()]. Null or empty lists are
        /// left alone, and frames with null names survive the first pass.
        /// </summary>
        public static void CleanUp(this List<Backtrace.Unity.Model.BacktraceStackFrame> value)
        {
            if (value == null || value.Count <= 0)
            {
                return;
            }

            value.RemoveAll(frame => frame.FunctionName != null
                                     && (frame.FunctionName.Contains("NLog") || frame.FunctionName.Contains("BacktraceTarget")));

            for (int i = 0; i < value.Count; i++)
            {
                if (string.IsNullOrEmpty(value[i].FunctionName))
                {
                    continue;
                }
                
                if (value[i].FunctionName.EndsWith(".MoveNext()"))
                {
                    // Nothing follows the MoveNext frame, so there is nothing to cut.
                    if (i + 1 >= value.Count)
                    {
                        break;
                    }

                    value.RemoveRange(i + 1, value.Count - (i + 1));
                    break;
                }
            }
        }
    }
}
