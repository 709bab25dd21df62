/*
 * Collects the parameters of one device_connected_by_user_event through chained With* calls and
 * sends them at the end. The constructor obtains a single data collector from the event manager;
 * each With* method writes one named parameter into it and returns the same instance, so calls can
 * be chained in any order. SendAsync forwards the collected data only when the connection-success
 * parameter has been set, so a caller must call WithConnectionSuccessful before sending or nothing
 * goes out.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    [Obsolete("The event: device_connected_by_user_event is relevant fo GA only. For snowplow, sensor events are in ISensorAnalyticsManager.")]
	public class DeviceConnectedByUserAnalytics
	{
		internal const string DeviceName = "device_name";
		internal const string DeviceConnectionInterface = "device_connection_interface";
		internal const string DeviceManufacturer = "device_manufacturer";
		internal const string EventName = "device_connected_by_user_event";

		internal const string AssignedToSourceTypeParam = "assigned_to_source_type";
		internal const string DeviceModelParam = "device_model";
		internal const string UserCancelledParam = "user_canceled";
		internal const string ConnectionSuccessfulParam = "connection_successful";
		internal const string AllowUnknownDevicesParam = "allow_unknown_devices";
		internal const string SystemOutOfChannelsParam = "system_out_of_channels";

		private readonly IAnalyticEventDataCollector dataCollector;

		/// <summary>
		/// Throws ArgumentNullException both when the manager is null and when it returns no
		/// collector, so dataCollector is never null once construction succeeds.
		/// </summary>
		public DeviceConnectedByUserAnalytics(IAnalyticEventManager analyticEventManager)
		{
			var collector = analyticEventManager?.CreateEventDataCollector(EventName);
			if (collector == null)
			{
				throw new ArgumentNullException(nameof(analyticEventManager));
			}
			dataCollector = collector;
		}

		public DeviceConnectedByUserAnalytics WithDeviceName(string name)
		{
			dataCollector.WithParameterValue(DeviceName, name);
			return this;
		}
		
		public DeviceConnectedByUserAnalytics WithAssignedToSourceType(DeviceSourceType sourceType)
		{
			dataCollector.WithParameterValue(AssignedToSourceTypeParam, sourceType.ToAnalyticsValue());
			return this;
		}
		
		public DeviceConnectedByUserAnalytics WithDeviceModel(string model)
		{
			dataCollector.WithParameterValue(DeviceModelParam, model);
			return this;
		}

		public DeviceConnectedByUserAnalytics WithManufacturer(string name)
		{
			dataCollector.WithParameterValue(DeviceManufacturer, name);
			return this;
		}

		/// <summary>
		/// ToAnalyticsValue throws ArgumentOutOfRangeException for an interface value outside the
		/// four it knows, so this call can throw.
		/// </summary>
		public DeviceConnectedByUserAnalytics WithConnectionInterfaceName(ConnectionInterface connection)
		{
			dataCollector.WithParameterValue(DeviceConnectionInterface, connection.ToAnalyticsValue());
			return this;
		}

		public DeviceConnectedByUserAnalytics WithUserCancelled(bool cancelled)
		{
			dataCollector.WithParameterValue(UserCancelledParam, cancelled);
			return this;
		}
		
		public DeviceConnectedByUserAnalytics WithConnectionSuccessful(bool successful)
		{
			dataCollector.WithParameterValue(ConnectionSuccessfulParam, successful);
			return this;
		}
		
		public DeviceConnectedByUserAnalytics WithAllowUnknownDevices(bool allowed)
		{
			dataCollector.WithParameterValue(AllowUnknownDevicesParam, allowed);
			return this;
		}
		
		public DeviceConnectedByUserAnalytics WithSystemOutOfChannels(bool outOfChannels)
		{
			dataCollector.WithParameterValue(SystemOutOfChannelsParam, outOfChannels);
			return this;
		}

		/// <summary>
		/// A null device leaves the collector unchanged. Name and interface are always written;
		/// manufacturer and model only when non-empty, so an empty value never overwrites one set
		/// earlier through WithManufacturer or WithDeviceModel.
		/// </summary>
		public DeviceConnectedByUserAnalytics WithDevice(BaseDevice device)
		{
			if (device == null)
			{
				return this;
			}
			
			WithDeviceName(device.Name)
				.WithConnectionInterfaceName(device.DeviceInfo.Interface);
      
			if (!string.IsNullOrEmpty(device.DeviceInfo.Manufacturer))
				WithManufacturer(device.DeviceInfo.Manufacturer);

			if (!string.IsNullOrEmpty(device.DeviceHwData.Model))
				WithDeviceModel(device.DeviceHwData.Model);
			
			return this;
		}

		/// <summary>
		/// Example: a chain that sets only name and interface reaches this check without
		/// connection_successful, so the method completes without sending anything.
		/// </summary>
		public async Task SendAsync()
		{
			// prevents duplicities when more event are triggered at once
			if (dataCollector.HasCustomParams && dataCollector.ContainParams(ConnectionSuccessfulParam))
			{
				// ConfigureAwait(false) lets the continuation run off the caller's synchronization
				// context.
				await dataCollector.SendAsync().ConfigureAwait(false);
			}
		}
	}
}
