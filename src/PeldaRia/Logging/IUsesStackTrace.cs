using NLog.Config;

namespace PeldaRia.Logging
{
    /// <summary>
    /// A log target that needs the call site of each event says so through StackTraceUsage.
    /// </summary>
    public interface IUsesStackTrace
    {
        StackTraceUsage StackTraceUsage { get; }
    }
}
