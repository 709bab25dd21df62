using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Writes a list of message parts as an int count followed by each part, and reads it back.
    /// </summary>
    public static class NetDataCollectionExtensions
    {
        public static void PutCollection<T>(this NetDataWriter w, uint version, List<T> items) where T : IMPNetSerializable
        {
            w.Put(items.Count);
            foreach (var item in items)
            {
                item.Serialize(w, version);
            }
        }

        /// <summary>
        /// Replaces the list's content with the parts read.
        /// </summary>
        public static void GetCollection<T>(this NetDataReader r, uint version, List<T> items) where T : IMPNetSerializable, new()
        {
            items.Clear();
            var count = r.GetInt();
            for (var i = 0; i < count; i++)
            {
                var item = new T();
                item.Deserialize(r, version);
                items.Add(item);
            }
        }
    }
}
