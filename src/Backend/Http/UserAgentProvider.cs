/*
 * Builds the HTTP user agent string once, on first use, from the App constant, the operating
 * system and platform names supplied by PlatformMethods, and the configured app version.
 */
using System;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http
{
	public static class UserAgentProvider
	{
		public static string UserAgent => userAgent.Value;
		/// <summary>
		/// Lazy computes each value only once, even when several threads read it first at the same
		/// time.
		/// </summary>
		private static readonly Lazy<string> userAgent = new Lazy<string>(GetUserAgent);
		private static readonly Lazy<string> osVersion = new Lazy<string>(GetOsVersion);
		private static readonly Lazy<string> deviceModel = new Lazy<string>(GetDeviceModel);
		private static readonly Lazy<string> platform = new Lazy<string>(GetPlatform);
		private static readonly Lazy<string> appVersion = new Lazy<string>(GetAppVersion);

		private static string OsVersion => osVersion.Value;
		private static string DeviceModel => deviceModel.Value;
		private static string Platform => platform.Value;
		private static string AppVersion => appVersion.Value;

		private const string App = "ROUVYAPP/1.0";

		private static string GetUserAgent()
		{
			// The result has the shape App (OsVersion) Platform/AppVersion, with the operating
			// system text in parentheses.
			return $"{App} ({OsVersion}) {Platform}/{AppVersion}";
		}

		private static string GetPlatform()
		{
			return PlatformMethods.GetPlatform();
		}

		private static string GetOsVersion()
		{
			return PlatformMethods.OperatingSystem();
		}

		private static string GetAppVersion()
		{
			return AppConfig.Version;
		}

		private static string GetDeviceModel()
		{
			return PlatformMethods.DeviceModel();
		}
	}
}
