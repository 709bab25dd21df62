/*
 * Base for concrete single devices that deliver training samples. The name, source types and
 * attributes are read from the current DeviceInfo, and the device lists only itself as its source.
 * Changes to the connection status and to DeviceInfo are published as messages through the base
 * Publish. Once the status reaches Released it no longer changes, and Release is the way to reach
 * that final state.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device
{
	public abstract class BaseDevice : AbstractDevice, ISampleSource, ISourceDevice
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();
		
		private DeviceInfo deviceInfo;

		/// <summary>
		/// Backs the SampleChanged event; it is protected so that subclasses can reach the
		/// handlers.
		/// </summary>
		protected WeakEvent<EventHandler<TrainingSample>> sampleChanged;

		protected BaseDevice(DeviceInfo info, IDeviceEnvironment settings, IEventAggregator messenger = null) : base(settings, messenger) 
		{
			deviceInfo = info;
			// A plain device is its own single source, so SourceDevices is never empty for it.
			SourceDevices = new BaseDevice[] { this };
		}

		public DeviceHwData DeviceHwData { get; } = new DeviceHwData();

		public abstract IEnumerable<TrainingSample> CurrentValues { get; }

		public abstract TrainingSample CurrentValue(SydenorAttribute attribute);

		public override IEnumerable<BaseDevice> SourceDevices { get; }
		
		public override SourceDeviceType Type => SourceDeviceType.SimpleDevice;

		public override DeviceSourceType SupportedSourceTypes => DeviceInfo.SupportedSourceTypes;

		public IEnumerable<SydenorAttribute> SupportedAttributes => DeviceInfo.SupportedAttributes;

		public event EventHandler<TrainingSample> SampleChanged
		{
			add => sampleChanged += value;
			remove => sampleChanged -= value;
		}

		public override string Name => DeviceInfo.Name;

		public override DeviceConnectionStatus ConnectionStatus
		{
			get => connectionStatus;
			protected set
			{
				if (connectionStatus == value)
					return;
				// Released is final: any later change is logged and ignored, so a released device
				// never reports Connected again.
				if (connectionStatus == DeviceConnectionStatus.Released)
				{
					Log.Warn("Should not change the state of released device");
					return;
				}
				connectionStatus = value;
				Publish(new DeviceConnectionStatusChangedMessage(this));
			}
		}
		private DeviceConnectionStatus connectionStatus = DeviceConnectionStatus.Disconnected;
		

		public DeviceInfo DeviceInfo
		{
			get => deviceInfo;
			protected set
			{
				// Assigning through this property publishes DeviceInfoChangedMessage; the
				// constructor writes the field directly, so no message is sent at construction.
				deviceInfo = value ?? throw new ArgumentNullException(nameof(DeviceInfo), $"Value assigned to {nameof(DeviceInfo)} can not be null");
				Publish(new DeviceInfoChangedMessage(deviceInfo));
			}
		}

		public string Address => DeviceInfo.Address;

		public override bool IsConnected => connectionStatus == DeviceConnectionStatus.Connected;

		protected internal virtual void Release()
		{
			ConnectionStatus = DeviceConnectionStatus.Released;
		}
	}
}
