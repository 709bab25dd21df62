/*
 * Android log priority levels, numbered 2 to 7 as in Android's log API.
 */
namespace PeldaRia.Scripts.Logging
{
    internal enum AndroidLogPriority
    {
        VERBOSE = 2,
        DEBUG = 3,
        INFO = 4,
        WARN = 5,
        ERROR = 6,
        ASSERT = 7
    }
}
