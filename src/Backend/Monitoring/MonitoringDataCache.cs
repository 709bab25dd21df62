using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Monitoring
{
    /// <summary>
    /// Bounded FIFO store. New values wait in buffer; Data() moves them to cached. Together they
    /// never hold more than bufferSize items.
    /// </summary>
    public class MonitoringDataCache<T>
    {
        private readonly int bufferSize;
        private readonly Queue<T> buffer;
        private readonly List<T> cached;

        public MonitoringDataCache(int bufferSize = 1000)
        {
            if (bufferSize < 1)
            {
                throw new ArgumentException("Must have buffer size > 0", nameof(bufferSize));
            }
            buffer = new Queue<T>(bufferSize); //create pool with max size bufferSize
            cached = new List<T>(bufferSize);
            this.bufferSize = bufferSize;
        }

        /// <summary>
        /// When full, evicts the oldest item, which is in cached if cached has any. With size 3,
        /// adding a, b, c and then d leaves b, c, d.
        /// </summary>
        public void Add(T value) {
            //check if pool is full
            if (cached.Count + buffer.Count == bufferSize) {
                //if pool is full remove oldest,
                //this is basically a queue (look up its fifo function, first in first out)
                if (cached.Count > 0)
                {
                    cached.RemoveAt(0);
                }
                else
                {
                    buffer.Dequeue();
                }
            }
            //add data to pool.
            buffer.Enqueue(value);
        }
        
        //return array of data so that user can easily operate on it using linq etc.
        public T[] Data() {
            // Moves pending items after the ones already read, so repeated calls return every item
            // still kept, oldest first.
            cached.AddRange(buffer);
            buffer.Clear();

            return cached.ToArray();
        }

        /// <summary>
        /// Drops only items already returned by Data(). Items added since then stay.
        /// </summary>
        public void ClearCache()
        {
            cached.Clear();
        }

        public void ClearAll()
        {
            cached.Clear();
            buffer.Clear();
        }
    }
}
