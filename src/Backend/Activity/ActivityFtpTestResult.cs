/*
 * Carries whether an FTP test succeeded and the new value it produced.
 */
namespace Sydenor.Backend.Activity
{
    public class ActivityFtpTestResult
    {
        public bool Success { get; set; }
        public int NewValue { get; set; }
    }

}
