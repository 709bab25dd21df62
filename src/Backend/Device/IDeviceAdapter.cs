using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Finds, creates and releases devices of one or more connection interfaces.
    /// </summary>
    public interface IDeviceAdapter : IDisposable
    {
        DeviceAdapterState State { get; }

        bool IsScanning { get; }

        bool IsDisposed { get; }

        IEnumerable<ConnectionInterface> Interfaces { get; }

        void Reset();

        /// <summary>
        /// Signal strength of a device in range, or null when this adapter does not know it.
        /// </summary>
        SignalStrength SignalStrength(string deviceAddress);

        DeviceAdapterState GetState(ConnectionInterface connectionInterface);

        bool StartScan();

        void StopScan();

        bool IsDeviceCreated(DeviceInfo deviceInfo);

        /// <summary>
        /// Null when this adapter cannot create the device.
        /// </summary>
        BaseDevice CreateDevice(DeviceInfo deviceInfo);

        bool ReleaseDevice(BaseDevice device);

        IEnumerable<BaseDevice> GetDevices();
    }
}
