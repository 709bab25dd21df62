/*
 * Callback shapes for the results of characteristic reads, writes, discovery and notification
 * set-up. Each one passes the reporting interface, the item acted on and a response.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// A read delivers the characteristic's value as bytes inside the response.
    /// </summary>
    public delegate void CharacteristicReadCallback(
        IBleHwInterface hwInterface,
        BleCharacteristicInfo characteristic,
        BleResponse<Byte[]> response);
    
    /// <summary>
    /// The response to a write carries a BleCharacteristicWriteType rather than data.
    /// </summary>
    public delegate void CharacteristicWroteCallback(
        IBleHwInterface hwInterface,
        BleCharacteristicInfo characteristic,
        BleResponse<BleCharacteristicWriteType> response);
    
    /// <summary>
    /// Discovery hands back the characteristics of the given service as a list inside the response.
    /// </summary>
    public delegate void CharacteristicsDiscoveredCallback(
        IBleHwInterface hwInterface,
        BleServiceInfo service,
        BleResponse<List<BleCharacteristicInfo>> response);
    
    public delegate void CharacteristicNotificationEnabledCallback(
        IBleHwInterface hwInterface,
        BleCharacteristicInfo characteristic, 
        BleResponse response);
}
