/*
 * Caches what is known about each scanned device, keyed by an address string: the ANT channel id
 * text or the BLE peripheral address. Each item merges successive advertisements, keeps the latest
 * signal strength with its time, and builds a DeviceInfo from the merged advertisement. Once info
 * from a connected device arrives, advertisements stop replacing that info. ScanDevicesCache
 * creates an item on the first update for an address, while reads return null for unknown
 * addresses.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ant.Scan;
using Sydenor.Backend.Device.Ble.Scan;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Scan {
    public class ScanDeviceCacheItem {
        public DeviceInfo Info { get; private set; }

        public string Address { get; }
        public SignalStrength SignalStrength { get; private set; }

        public TimeSpan LastAdvUpdate { get; private set; }

        public TimeSpan LastDeviceInfoUpdate { get; private set; }


        private IAdvertisementInfo advInfo;

        private bool fromConnectedDevice;


        public ScanDeviceCacheItem(string address) {
            Address = address ?? throw new ArgumentNullException("address", "Input address info can not be null");
        }

        /// <summary>
        /// Times default to Clock.Now. The first advertisement is stored as is, and later ones are
        /// merged into the stored one. RSSI is refreshed on every call, even after connected info
        /// is set, but LastDeviceInfoUpdate and Info stop changing from then on.
        /// </summary>
        public TInfo Update<TInfo>(TInfo newAdvInfo, TimeSpan? timeStamp = null) where TInfo : IAdvertisementInfo {

            LastAdvUpdate = timeStamp ?? Clock.Now;
            
            advInfo = advInfo?.Merge(newAdvInfo) ?? newAdvInfo;

            UpdateRssi(newAdvInfo.Rssi, LastAdvUpdate);

            // time to update general info
            if (fromConnectedDevice)
                return (TInfo)advInfo; //do not overwrite info from connected device
                
            LastDeviceInfoUpdate = LastAdvUpdate;
            // Merges the new advertisement-derived info into any existing Info rather than
            // replacing it.
            Info = DeviceInfo.Merge(Info, advInfo.CreateDeviceInfo());
            
            return (TInfo)advInfo;
        }

        /// <summary>
        /// Replaces Info outright instead of merging, and sets the flag that makes later
        /// advertisements leave it alone.
        /// </summary>
        public DeviceInfo Update(DeviceInfo connectedInfo, TimeSpan? timeStamp = null) {
            fromConnectedDevice = true;
            LastDeviceInfoUpdate = timeStamp ?? Clock.Now;
            
            return Info = connectedInfo;
        }

        public void UpdateRssi(int rssi, TimeSpan? timeStamp = null) => SignalStrength = new SignalStrength(rssi, timeStamp ?? Clock.Now);
    }

    public class ScanDevicesCache {
        
        private readonly Dictionary<string, ScanDeviceCacheItem> items = new Dictionary<string, ScanDeviceCacheItem>();
        
        /// <summary>
        /// Null when the address has never been seen.
        /// </summary>
        public DeviceInfo GetInfo(string address) => items.GetValueOrDefault(address)?.Info;

        /// <summary>
        /// ANT entries are keyed by the channel id's string form, so they share the dictionary with
        /// BLE addresses.
        /// </summary>
        public AntChannelInfo Update(AntChannelInfo advInfo) => GetOrAdd(advInfo.ChannelId.ToString()).Update(advInfo);
        public BleAdvertisementInfo Update(BleAdvertisementInfo advInfo) => GetOrAdd(advInfo.Peripheral.Address).Update(advInfo);

        public DeviceInfo Update(DeviceInfo connectedInfo) => GetOrAdd(connectedInfo.Address).Update(connectedInfo);
        public void UpdateRssi(string address, int rssi) => GetOrAdd(address).UpdateRssi(rssi);

        public ScanDeviceCacheItem Get(string address) => items.GetValueOrDefault(address); 
        
        /// <summary>
        /// Creates and stores an empty item on first use, so updates never fail for an unknown
        /// address.
        /// </summary>
        private ScanDeviceCacheItem GetOrAdd(string address) => items.TryGetValue(address, out var item) ? item : Add(address);
        private ScanDeviceCacheItem Add(string address) {
            var item = new ScanDeviceCacheItem(address);
            items.Add(address, item);
            return item;
        }
    }
}
