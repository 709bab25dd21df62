using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PeldaRia.Utils.Clocks;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// Watches how many elements wait in a buffer that one thread fills and another empties, and
    /// tells whether it has been shrinking over the last window of time (the filling side cannot
    /// keep up, e.g. the stream is too slow for the quality).
    /// </summary>
    public class BufferTrendMonitor
    {
        public enum BufferTrend
        {
            Stable,
            BufferShrinking
        }

        private readonly TimeSpan window;
        private readonly Queue<KeyValuePair<TimeSpan, int>> samples = new Queue<KeyValuePair<TimeSpan, int>>();
        private readonly object sync = new object();
        private int count;
        private BufferTrend trend = BufferTrend.Stable;

        /// <param name="windowMilliseconds">The span of time the trend is taken over.</param>
        public BufferTrendMonitor(int windowMilliseconds)
        {
            window = TimeSpan.FromMilliseconds(windowMilliseconds);
        }

        public void IncrementCurrentBufferElementsCount(int elements)
        {
            Interlocked.Add(ref count, elements);
        }

        public void DecrementCurrentBufferElementsCount(int elements)
        {
            Interlocked.Add(ref count, -elements);
        }

        /// <summary>
        /// Forgets the count and the samples, e.g. after a seek emptied the buffer.
        /// </summary>
        public void Reset()
        {
            lock (sync)
            {
                Interlocked.Exchange(ref count, 0);
                samples.Clear();
                trend = BufferTrend.Stable;
            }
        }

        /// <summary>
        /// Takes a sample of the count now. Once the samples span the whole window, the buffer is
        /// shrinking when the count now is below the count a window ago.
        /// </summary>
        public void UpdateTrend()
        {
            lock (sync)
            {
                var now = Clock.Now;
                var current = Volatile.Read(ref count);
                samples.Enqueue(new KeyValuePair<TimeSpan, int>(now, current));

                // Keeps the newest sample that is at least a window old, as the reference.
                while (samples.Count > 1 && now - samples.ElementAt(1).Key >= window)
                {
                    samples.Dequeue();
                }

                var oldest = samples.Peek();
                if (now - oldest.Key < window)
                {
                    trend = BufferTrend.Stable;
                    return;
                }

                trend = current < oldest.Value ? BufferTrend.BufferShrinking : BufferTrend.Stable;
            }
        }

        public BufferTrend GetCurrentTrend()
        {
            lock (sync)
            {
                return trend;
            }
        }
    }
}
