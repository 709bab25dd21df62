/*
 * Wraps exactly one BaseDevice and forwards to it the connection status, connection flag,
 * supported commands, command sending, name and signal strength. The setters for the forwarded
 * state throw NotSupportedException, because that state is read from the wrapped device.
 */
using System;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
	/// <summary>
	/// Device refering to only single source only
	/// </summary>
	public abstract class SingleDeviceWrapper : WrapperDevice
	{
		protected SingleDeviceWrapper(BaseDevice device) : base(new System.Collections.Generic.List<BaseDevice>() { device }, device.Settings)
		{
			Device = device ?? throw new System.ArgumentException($"Device can not be null");
		}

		public BaseDevice Device { get; }

		public DeviceInfo DeviceInfo
		{
			get => Device.DeviceInfo;
			protected set => throw new NotSupportedException();
		}

		public override DeviceConnectionStatus ConnectionStatus {
			get => Device.ConnectionStatus;
			protected set => throw new NotSupportedException();
		}

		public override bool IsConnected => Device.IsConnected;
		public override Backend.Device.Commands.CommandType SupportedCommands => Device.SupportedCommands;

		public override bool SendCommand(Commands.Command command)
		{
			return Device.SendCommand(command);
		}

		/// <summary>
		/// Goes through the wrapper's own DeviceInfo property, which reads the wrapped device's
		/// DeviceInfo.
		/// </summary>
		public override DeviceSourceType SupportedSourceTypes => DeviceInfo.SupportedSourceTypes;
		public override string Name => Device.Name;

		public override SignalStrength SignalStrength {
			get => Device.SignalStrength;
			internal set => throw new NotSupportedException();
		}
	}
}
