// Stand-in for the Backtrace crash-reporting client (Backtrace.Unity): it keeps the attributes,
// runs its skip filter on each report and adds the attributes to it, and sends nothing.
using System;
using System.Collections.Generic;
using Backtrace.Unity.Model;
using Backtrace.Unity.Types;

namespace Backtrace.Unity
{
    /// <summary>
    /// Gives each report it is sent the attributes set so far; no report is kept or sent.
    /// </summary>
    public class BacktraceClient
    {
        private readonly BacktraceConfiguration configuration;
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        private BacktraceClient(BacktraceConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Returns true for a report that must not be kept.
        /// </summary>
        public Func<ReportFilterType, Exception, string, bool> SkipReport { get; set; }

        public static BacktraceClient Initialize(BacktraceConfiguration configuration)
        {
            return new BacktraceClient(configuration);
        }

        /// <summary>
        /// Adds or replaces attributes sent with every later report.
        /// </summary>
        public void SetAttributes(Dictionary<string, string> values)
        {
            lock (attributes)
            {
                foreach (KeyValuePair<string, string> pair in values)
                {
                    attributes[pair.Key] = pair.Value;
                }
            }
        }

        public void Send(BacktraceReport report)
        {
            if (!configuration.Enabled)
            {
                return;
            }

            ReportFilterType type = report.Exception != null ? ReportFilterType.Exception : ReportFilterType.Message;
            if (SkipReport != null && SkipReport(type, report.Exception, report.Message))
            {
                return;
            }

            lock (attributes)
            {
                foreach (KeyValuePair<string, string> pair in attributes)
                {
                    if (!report.Attributes.ContainsKey(pair.Key))
                    {
                        report.Attributes[pair.Key] = pair.Value;
                    }
                }
            }
        }
    }
}
