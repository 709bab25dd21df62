/*
 * Builds the iOS device id as IOS_ plus Unity's unique device identifier; all other behaviour
 * comes from PlatformMethods.
 */
using PeldaRia.Configurations;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
	public class IOSPlatformMethods : PlatformMethods
	{
		public IOSPlatformMethods(IBuildConfig buildconfig = null) : base(buildconfig)
		{
		}

		protected override string GetDeviceId()
		{
			return "IOS_" + SystemInfo.deviceUniqueIdentifier;
		}
	}
}
