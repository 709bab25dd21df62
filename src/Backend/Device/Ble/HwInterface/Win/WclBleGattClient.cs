using System;
using System.Runtime.InteropServices;
using Sydenor.Backend.Device.Ble.HwInterface.Win.CPPBridge;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    /// <summary>
    /// A GATT connection to one peripheral through the native plugin. Calls run on the owning
    /// worker thread and report connects, disconnects and notified values through the callbacks
    /// set.
    /// </summary>
    internal class WclBleGattClient : IDisposable
    {
        /// <summary>
        /// The result of an operation that needs a connection while there is none.
        /// </summary>
        private const int NotConnected = 0x00050031;

        /// <summary>
        /// The result of a connect while the client is not disconnected.
        /// </summary>
        private const int NotDisconnected = 0x00050030;

        /// <summary>
        /// The largest attribute value GATT allows.
        /// </summary>
        private const int MaxValueLength = 512;

        internal delegate void ConnectionDelegate(WclBleGattClient sender, int result);

        internal delegate void CharacteristicChangedDelegate(WclBleGattClient sender, ushort handle, byte[] value);

        private readonly long address;
        private readonly IntPtr radio;

        // Held here so the native plugin's function pointer stays valid while connected.
        private readonly WclBleNative.ValueChangedCallback valueChanged;
        private IntPtr client;

        public WclBleGattClient(long address, IntPtr radio)
        {
            this.address = address;
            this.radio = radio;
            valueChanged = OnValueChanged;
        }

        public ConnectionDelegate Connected { get; set; }

        public ConnectionDelegate Disconnected { get; set; }

        public CharacteristicChangedDelegate CharacteristicChanged { get; set; }

        public WclBleGattClientState State { get; private set; } = WclBleGattClientState.Disconnected;

        /// <summary>
        /// Connects and reports the result through Connected, failed or not.
        /// </summary>
        public int Connect()
        {
            if (State != WclBleGattClientState.Disconnected)
            {
                return NotDisconnected;
            }
            State = WclBleGattClientState.Connecting;
            int err = WclBleNative.GattConnect(radio, address, valueChanged, out client);
            State = WclBleErrors.IsSuccessCode(err) ? WclBleGattClientState.Connected : WclBleGattClientState.Disconnected;
            Connected?.Invoke(this, err);
            return err;
        }

        /// <summary>
        /// Disconnects and reports it through Disconnected, with the plugin's result as reason.
        /// </summary>
        public int Disconnect()
        {
            if (State != WclBleGattClientState.Connected)
            {
                return NotConnected;
            }
            State = WclBleGattClientState.Disconnecting;
            int err = WclBleNative.GattDisconnect(client);
            client = IntPtr.Zero;
            State = WclBleGattClientState.Disconnected;
            Disconnected?.Invoke(this, err);
            return err;
        }

        public int DiscoverServices(out GattServices services)
        {
            services = default;
            return State != WclBleGattClientState.Connected ? NotConnected : WclBleNative.GattReadServices(client, out services);
        }

        public int DiscoverCharacteristics(GattService service, out GattCharacteristics characteristics)
        {
            characteristics = default;
            return State != WclBleGattClientState.Connected ? NotConnected : WclBleNative.GattReadCharacteristics(client, ref service, out characteristics);
        }

        public int ReadCharacteristicValue(GattCharacteristic characteristic, out byte[] data)
        {
            data = null;
            if (State != WclBleGattClientState.Connected)
            {
                return NotConnected;
            }
            var buffer = new byte[MaxValueLength];
            int err = WclBleNative.GattReadValue(client, ref characteristic, buffer, (uint)buffer.Length, out uint length);
            if (WclBleErrors.IsSuccessCode(err))
            {
                data = new byte[length];
                Array.Copy(buffer, data, (int)length);
            }
            return err;
        }

        public int SubscribeCharacteristic(GattCharacteristic characteristic)
        {
            return State != WclBleGattClientState.Connected ? NotConnected : WclBleNative.GattSubscribe(client, ref characteristic);
        }

        public int WriteCharacteristic(GattCharacteristic characteristic, byte[] data)
        {
            return State != WclBleGattClientState.Connected ? NotConnected : WclBleNative.GattWriteValue(client, ref characteristic, data, (uint)data.Length);
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void OnValueChanged(ushort handle, IntPtr value, uint length)
        {
            var data = new byte[length];
            if (length > 0)
            {
                Marshal.Copy(value, data, 0, (int)length);
            }
            CharacteristicChanged?.Invoke(this, handle, data);
        }
    }
}
