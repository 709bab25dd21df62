using Caliburn.Micro;
using Sydenor.Backend.Logging;
using PeldaRia.Utils;

namespace Sydenor.Utils
{
    public static class ApplicationUtils
    {
        public static void Quit(int exitCode = 0)
        {
            var loggingManager = IoC.Get<ILoggingManager>();
            // Setting metadata for Backtrace to be able distinguish between reports sent due to "real" exceptions and those sent after user quits game so will never see
            loggingManager?.SetUserMetadata("quitting", "true");

            global::PeldaRia.Utils.ApplicationUtils.Quit(exitCode);
        }
    }
}
