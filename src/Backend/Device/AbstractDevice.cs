/*
 * Defines the common base for source devices. Subclasses supply the name, device type, source
 * types, referenced devices, supported commands and connection state. The base keeps the
 * environment settings and hands messages to the event aggregator given to it. Commands are
 * refused by default, and ToData serializes the device through SourceDeviceData.From.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Storage;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
	public abstract class AbstractDevice : EventAggregatorSubscriber, ISourceDevice, IDeviceCommandProcessor, IDataSerializable<SourceDeviceData>
	{
		protected AbstractDevice(IDeviceEnvironment settings, IEventAggregator messenger = null) : base(messenger) 
		{
			Settings = settings;
		}

		public abstract DeviceSourceType SupportedSourceTypes { get; }

		public abstract string Name { get; }

		/// <summary>
		/// Referenced devices, maybe empty. Normally shall not reference itself.
		/// </summary>
		public abstract IEnumerable<BaseDevice> SourceDevices { get; }

		public abstract SourceDeviceType Type { get; }

		public virtual SourceDeviceData ToData()
		{
			return SourceDeviceData.From(this);
		}

		public virtual SignalStrength SignalStrength { get; internal set; }

		public IDeviceEnvironment Settings { get; }
		
		/// <summary>
		/// True only when every bit in flags is also set in SupportedCommands, so a combined flag
		/// value asks for all of those commands at once; a flags value of zero returns true.
		/// </summary>
		public bool SupportsCommands(CommandType flags)
		{
			return SupportedCommands.HasFlag(flags);
		}

		public abstract CommandType SupportedCommands { get; }

		public abstract bool IsConnected { get; }
		
		public abstract DeviceConnectionStatus ConnectionStatus { get; protected set; }

		public virtual bool SendCommand(Command command)
		{
			return false;
		}

		protected void Publish(object message)
		{
			messenger?.PublishOnCurrentThread(message);
		}
	}
}
