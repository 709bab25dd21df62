// Stand-in for Backtrace.Unity.Types: what a report is, for the skip filter, and how reports
// are told apart for deduplication.
using System;

namespace Backtrace.Unity.Types
{
    /// <summary>
    /// The kind of report the skip filter is asked about.
    /// </summary>
    public enum ReportFilterType
    {
        Message,
        Exception
    }

    /// <summary>
    /// Parts of a report compared to find repeats; combine with |.
    /// </summary>
    [Flags]
    public enum DeduplicationStrategy
    {
        None = 0,
        Default = 1,
        Classifier = 2,
        Message = 4
    }
}
