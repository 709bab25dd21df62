/*
 * Android variant that keeps Android's permissions and device id but marks its version string with
 * a trailing TG; for example, version 1.2 and build 345 give 1.2.345 TG.
 */
using PeldaRia.Configurations;

namespace Sydenor.Backend.Platform
{
    public class LorvavoPlatformMethods : AndroidPlatformMethods
    {
        public LorvavoPlatformMethods(IBuildConfig buildconfig = null) : base(buildconfig)
        {
        }

        public override string GetApplicationVersionWithBuild()
        {
            return Settings.AppConfig.Version + "." + buildConfig.BuildNumber + " TG";
        }
    }
}
