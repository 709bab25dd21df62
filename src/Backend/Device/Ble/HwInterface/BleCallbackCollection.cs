using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Callbacks waiting for BLE results, each kept under the peripheral, service or characteristic
    /// it was requested for. Safe to use from several threads.
    /// </summary>
    public class BleCallbackCollection
    {
        private readonly List<KeyValuePair<object, Delegate>> entries = new List<KeyValuePair<object, Delegate>>();

        /// <summary>
        /// A null callback is ignored.
        /// </summary>
        public void Add(object key, Delegate callback)
        {
            if (callback == null)
            {
                return;
            }

            lock (entries)
            {
                entries.Add(new KeyValuePair<object, Delegate>(key, callback));
            }
        }

        /// <summary>
        /// Callbacks of the given type registered for the peripheral or any of its services and
        /// characteristics, in the order they were added. They stay registered.
        /// </summary>
        public List<T> GetCallbacks<T>(BlePeripheralInfo peripheral) where T : Delegate
        {
            lock (entries)
            {
                return entries.Where(e => Equals(PeripheralOf(e.Key), peripheral)).Select(e => e.Value).OfType<T>().ToList();
            }
        }

        /// <summary>
        /// Removes the callbacks of the given type registered for exactly this key, then calls each
        /// of them.
        /// </summary>
        public void RemoveAndInvoke<T>(object key, Action<T> invoke) where T : Delegate
        {
            List<T> matching;
            lock (entries)
            {
                var removed = entries.Where(e => Equals(e.Key, key) && e.Value is T).ToList();
                foreach (var entry in removed)
                {
                    entries.Remove(entry);
                }

                matching = removed.Select(e => (T) e.Value).ToList();
            }

            matching.ForEach(invoke);
        }

        /// <summary>
        /// Drops every callback of the peripheral and of its services and characteristics.
        /// </summary>
        public void Clear(BlePeripheralInfo peripheral)
        {
            lock (entries)
            {
                entries.RemoveAll(e => Equals(PeripheralOf(e.Key), peripheral));
            }
        }

        public void ClearAll()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }

        private static BlePeripheralInfo PeripheralOf(object key)
        {
            switch (key)
            {
                case BlePeripheralInfo peripheral:
                    return peripheral;
                case BleServiceInfo service:
                    return service.Peripheral;
                case BleCharacteristicInfo characteristic:
                    return characteristic.Peripheral;
                default:
                    return null;
            }
        }
    }
}
