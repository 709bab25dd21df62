/*
 * Watchdog for two worker threads, loading and decoding: each thread calls its Ping method to
 * stamp the current time, and a periodic CheckThreads call compares those stamps against a fixed
 * period to raise freeze events. The frozen flags are shared state read through IsLoadingFreezed
 * and IsDecodingFreezed, and Reset restarts both timers and clears both flags.
 */
using System;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    public class FFmpegThreadsMonitor
    {
        public delegate void OnFFmpegThreadsMonitorEventHandler();

        public event OnFFmpegThreadsMonitorEventHandler OnLoadingFreezed;

        public event OnFFmpegThreadsMonitorEventHandler OnDecodingFreezed;

        /// <summary>
        /// Seconds without a ping before a thread counts as frozen; the comparison is strictly
        /// greater than, so exactly 20 seconds is not yet frozen.
        /// </summary>
        const int FreezePeriod = 20;

        DateTime lastPingFromLoadingThreadReceived;
        DateTime lastPingFromDecodingThreadReceived;

        bool loadingIsFreezed, decodingIsFreezed;

        public FFmpegThreadsMonitor()
        {
            lastPingFromLoadingThreadReceived = DateTime.Now;
            lastPingFromDecodingThreadReceived = DateTime.Now;
            loadingIsFreezed = false;
            decodingIsFreezed = false;
        }

        public void PingFromLoadingThread()
        {
            lastPingFromLoadingThreadReceived = DateTime.Now;
        }

        public void PingFromDecodingThread()
        {
            lastPingFromDecodingThreadReceived = DateTime.Now;
        }

        public void Reset()
        {
            lastPingFromLoadingThreadReceived = DateTime.Now;
            lastPingFromDecodingThreadReceived = DateTime.Now;
            this.loadingIsFreezed = false;
            this.decodingIsFreezed = false;
        }

        public bool IsLoadingFreezed()
        {
            return loadingIsFreezed;
        }

        public bool IsDecodingFreezed()
        {
            return decodingIsFreezed;
        }

        /// <summary>
        /// Events fire only on the change from running to frozen, so a stuck thread raises each
        /// event once; a later ping clears the flag on the next call without any event.
        /// </summary>
        public void CheckThreads()
        {
            var loadingFreezed = (DateTime.Now - lastPingFromLoadingThreadReceived).TotalSeconds > FreezePeriod;
            if (this.loadingIsFreezed != loadingFreezed)
            {
                this.loadingIsFreezed = loadingFreezed;
                if (loadingIsFreezed)
                    OnLoadingFreezed?.Invoke();
            }
            var decodingFreezed = (DateTime.Now - lastPingFromDecodingThreadReceived).TotalSeconds > FreezePeriod;
            if (this.decodingIsFreezed != decodingFreezed)
            {
                this.decodingIsFreezed = decodingFreezed;
                if (decodingIsFreezed)
                    OnDecodingFreezed?.Invoke();
            }
        }
    }
}
