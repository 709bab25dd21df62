/*
 * Decides whether an exception or log message should be kept out of Backtrace crash reports.
 * ClientSkipReport returns true to skip: it checks the exception type first, then the exception's
 * full text against a regex of known network and third-party errors, then its stack trace.
 * Exceptions raised from Update, LateUpdate or FixedUpdate are reported once per distinct stack
 * trace and message. Those are tracked in a static set that lives for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Backtrace.Unity.Types;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Logging
{
    public static class BacktraceFilter
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Keys are stack trace plus message; an entry is added the first time it is seen and is
        /// never removed.
        /// </summary>
        private static readonly HashSet<string> reportedUpdateExceptions = new HashSet<string>();
        
        /// <summary>
        /// Frames from UnityEngine.UI.FontUpdateTracker.RebuildForFont make a report skippable
        /// whatever its message says.
        /// </summary>
        private static readonly Regex ignoredByStacktrace = new Regex(
            @"("
             + @"(UnityEngine\.UI\.FontUpdateTracker\.RebuildForFont)"
            + @")",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        
        /// <summary>
        /// Matched anywhere in the text, case-insensitively; the entries in other languages are
        /// matched literally, the same way as the English ones.
        /// </summary>
        private static readonly Regex ignoredByMessage = new Regex( 
              @"("
                 + @"(WebException:( Error:?)? (NameResolutionFailure|ConnectFailure|getting response stream" 
                 + @"|The request was canceled))"
             + @"|(IOException: Unable to read data from the transport connection)"
             + @"|(The remote server returned an error: \(404\) Not Found)"
             + @"|(Error: SecureChannelFailure \(Unable to read data from the transport connection: "
             + @"Network subsystem is down\.\))"
             + @"|(The socket has been shut down)"
             + @"|(The operation has timed out)"
             + @"|(Connection timed out)"
             + @"|(A task was canceled\.)"
             + @"|(Connection reset by peer)"
             + @"|(A socket operation was attempted to an unreachable network)"
             + @"|(A connection attempt failed because the connected party did not properly respond after" 
             + @" a period of time, or established connection failed because connected host has failed to respond\.)"
             + @"|(The requested address is not valid in this context)"
             + @"|(Network is unreachable)"
             + @"|(No route to host)"
             + @"|(A socket operation was attempted to an unreachable host\.)"
             + @"|(Tentativo di operazione del socket verso un host non raggiungibile\.)"
             + @"|(Попытка установить соединение была безуспешной)"
             + @"|(En socket-handling blev forsøgt til en vært, der ikke kunne nås)"
             + @"|(Got null handle from IDXGIResource::GetSharedHandle)"
             + @"|(\[AVProVideo\] Error: Decode failed)"
             + @"|(Unable to cast object of type 'RouteInfoData' to type 'IList'\.)"
             + @"|(<RI\.Hid> Failed to create device file)"
             + @"|(\[3D WebView\])"
             + @")", 
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        
        /// <summary>
        /// The type argument is not read. With no exception only msg is tested. An error thrown
        /// while filtering is logged and the report is kept, since the method then falls through to
        /// return false.
        /// </summary>
        public static bool ClientSkipReport(ReportFilterType type, Exception e, string msg)
        {
            if (e == null)
            {
                return FilterByMessage(msg);
            }

            try
            {
                if (FilterByType(e)) return true;
        
                // The patterns are tested against ExceptionUtils.StrictToString(e), not e.Message;
                // several patterns begin with an exception type name such as WebException: or
                // IOException:.
                if (FilterByMessage(ExceptionUtils.StrictToString(e))) return true;
        
                if (FilterByStackTrace(e)) return true;
            }
            catch (Exception filterException)
            {
                Log.Warn(filterException, "Unable to filter Backtrace report: " + filterException.Message);
            }
              
            return false;
        }
        
        private static bool FilterByStackTrace(Exception e)
        {
            if (e.StackTrace == null) return false;
        
            // The bare Contains("Update") is a cheap pre-check, since all six call-site forms
            // contain it; both the "()" and " ()" spellings are accepted. Example: a second
            // identical NullReferenceException from a LateUpdate returns true here, while the
            // first one falls through to the regex.
            if (e.StackTrace.Contains("Update") 
                && (e.StackTrace.Contains(".Update()") || e.StackTrace.Contains(".Update ()") 
                    || e.StackTrace.Contains(".LateUpdate()") || e.StackTrace.Contains(".LateUpdate ()") 
                    || e.StackTrace.Contains(".FixedUpdate()") || e.StackTrace.Contains(".FixedUpdate ()")))
            {
                if (reportedUpdateExceptions.Contains(e.StackTrace + e.Message))
                {
                    return true;
                }
                reportedUpdateExceptions.Add(e.StackTrace + e.Message);
            }
        
            return ignoredByStacktrace.IsMatch(e.StackTrace);
        }
        
        private static bool FilterByMessage(string message)
        {
            // Null or empty messages are never skipped.
            return !string.IsNullOrEmpty(message) && ignoredByMessage.IsMatch(message);
        }
        
        private static bool FilterByType(Exception e)
        {
            // The is check also matches subclasses such as TaskCanceledException.
            return e is OperationCanceledException;
        }
    }
}
