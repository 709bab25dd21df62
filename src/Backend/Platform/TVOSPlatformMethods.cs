/*
 * Builds the tvOS device id as TVOS_ plus Unity's unique device identifier, relying on
 * PlatformMethods for every other member.
 */
using PeldaRia.Configurations;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
    public class TVOSPlatformMethods : PlatformMethods
    {
        public TVOSPlatformMethods(IBuildConfig buildconfig = null) : base(buildconfig)
        {
        }

        protected override string GetDeviceId()
        {
            return "TVOS_" + SystemInfo.deviceUniqueIdentifier;
        }
    }
}
