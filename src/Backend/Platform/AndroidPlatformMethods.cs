/*
 * Supplies the Android device id and Bluetooth permission handling. Below OS level 31 the
 * fine-location permission is requested and checked; at 31 and above the BLUETOOTH_SCAN and
 * BLUETOOTH_CONNECT pair is used. The OS level is read once in the constructor. A granted result
 * is cached in a field, so later checks skip the platform query.
 */
using PeldaRia.Configurations;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
	public class AndroidPlatformMethods : PlatformMethods
	{	
		private const string AndroidPermissionBluetoothScan = "android.permission.BLUETOOTH_SCAN";
		
		private const string AndroidPermissionBluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
		
		/// <summary>
		/// Set only by CheckBluetoothPermission when the query succeeds, and shared by both OS
		/// branches, so once true it stays true for this instance.
		/// </summary>
		private bool locationPermissionGranted;
		
		private readonly int osInt;
		
		public AndroidPlatformMethods(IBuildConfig buildconfig = null) : base(buildconfig)
		{
			osInt = GetOsInt();
		}

		protected override string GetDeviceId()
		{
			return $"AND_{SystemInfo.deviceUniqueIdentifier}";
		}

		public override bool ShouldCheckLocationPermission()
		{
			return true;
		}

		public override void AskBluetoothPermission()
		{
			// Returns early when access is already granted, so the system prompt is not raised
			// again.
			if (CheckBluetoothPermission())
			{
				return;
			}

			// Below level 31 the fine-location permission is requested, and
			// CheckBluetoothPermission checks that same permission on its matching branch, so the
			// two must stay in step.
			if (osInt < 31)
			{
				UnityEngine.Android.Permission.RequestUserPermissions(new[] { "android.permission.ACCESS_FINE_LOCATION" });
				return;
			}
			UnityEngine.Android.Permission.RequestUserPermissions(new[] { AndroidPermissionBluetoothScan, AndroidPermissionBluetoothConnect });
		}

		public override bool CheckBluetoothPermission()
		{
			if (osInt < 31)
			{
				if (!locationPermissionGranted)
				{
					return locationPermissionGranted = UnityEngine.Android.Permission.HasUserAuthorizedPermission("android.permission.ACCESS_FINE_LOCATION");
				}
				return true;
			}

			if (!locationPermissionGranted)
			{
				// Both permissions must be granted; with only one, the result is false and nothing
				// is cached.
				return locationPermissionGranted = UnityEngine.Android.Permission.HasUserAuthorizedPermission(AndroidPermissionBluetoothScan) && UnityEngine.Android.Permission.HasUserAuthorizedPermission(AndroidPermissionBluetoothConnect);
			}
			return true;
		}

		/// <summary>
		/// Returns the constant DefaultOs, 30, which the constructor stores in osInt.
		/// </summary>
		private static int GetOsInt()
		{
			const int DefaultOs = 30;
			
			return DefaultOs;
		}
	}
}
