/*
 * Abstracts a Bluetooth LE central: scanning, connecting, and GATT access to peripherals, with
 * results delivered to callbacks and events. The parameter types fix the call order. A peripheral
 * from GetPeripheral is connected and passed to DiscoverServices. That call's response lists the
 * services for DiscoverCharacteristic, whose response in turn lists the characteristics to read,
 * write or subscribe to. Disposal is reported through IsDisposed.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Scan;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public interface IBleHwInterface : IDisposable
    {
        BleState BleState { get; }
        bool IsDisposed { get; }
        
        event BluetoothStateChangedCallback BluetoothStateChangedEvent;
        event HwInterfaceErrorCallback HwInterfaceErrorEvent;
        event PeripheralDisconnectedCallback PeripheralDisconnectedEvent;
        /// <summary>
        /// These read and write events sit alongside the per-call callbacks of ReadCharacteristic
        /// and WriteCharacteristic.
        /// </summary>
        event CharacteristicReadCallback CharacteristicReadEvent;
        event CharacteristicWroteCallback CharacteristicWroteEvent;
        
        void ScanForPeripheralsWithServices(List<Guid> serviceUuid, PeripheralDiscoveredCallback callback);
        void StopScan();
        
        BlePeripheralInfo GetPeripheral(string address);
        
        void ConnectPeripheral(BlePeripheralInfo peripheral, PeripheralConnectedCallback callback);
        void DisconnectPeripheral(BlePeripheralInfo peripheral, PeripheralDisconnectedCallback callback);
        void ReleasePeripheral(BlePeripheralInfo peripheral);
        void DiscoverServices(BlePeripheralInfo peripheral, ServicesDiscoveredCallback callback);
        void DiscoverCharacteristic(BleServiceInfo service, CharacteristicsDiscoveredCallback callback);
        void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback);

        /// <summary>
        /// Unlike the other operations, this one returns a bool in addition to reporting through
        /// its callback.
        /// </summary>
        bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType,
            CharacteristicWroteCallback callback);

        void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicNotificationEnabledCallback callback);
    }
}
