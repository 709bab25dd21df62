using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Sydenor.Backend.Device.Ble.Extension
{
    /// <summary>
    /// Log names for the GATT identifiers of <see cref="BleApi"/>.
    /// </summary>
    public static class BleApiExtension
    {
        private static readonly Dictionary<Guid, string> Names = CreateNames();

        /// <summary>
        /// The BleApi field name with its kind, e.g. "Characteristic.IndoorBikeData", or the id
        /// itself when BleApi does not name it.
        /// </summary>
        public static string ToLogString(this Guid id)
        {
            return Names.TryGetValue(id, out var name) ? name : id.ToString();
        }

        private static Dictionary<Guid, string> CreateNames()
        {
            var names = new Dictionary<Guid, string>();
            // Characteristics first, so an id shared with a service keeps the characteristic name.
            AddFields(names, typeof(BleApi.Characteristics), "Characteristic");
            AddFields(names, typeof(BleApi.Services), "Service");
            return names;
        }

        private static void AddFields(Dictionary<Guid, string> names, Type type, string kind)
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(Guid)))
            {
                var id = (Guid) field.GetValue(null);
                if (!names.ContainsKey(id))
                {
                    names[id] = $"{kind}.{field.Name}";
                }
            }
        }
    }
}
