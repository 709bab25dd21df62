/*
 * Builds the macOS device id as OSX_ plus Unity's unique device identifier; all other behaviour
 * comes from PlatformMethods.
 */
using PeldaRia.Configurations;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
	public class MacPlatformMethods : PlatformMethods
	{
		public MacPlatformMethods(IBuildConfig buildconfig = null) : base(buildconfig)
		{
		}

		protected override string GetDeviceId()
		{
			return "OSX_" + SystemInfo.deviceUniqueIdentifier;
		}
	}
}
