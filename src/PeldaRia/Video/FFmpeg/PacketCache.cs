/*
 * Pools FFmpeg packets behind one lock so packets can be queued by one thread and taken by
 * another. AllocPacketWrapper hands out a recycled wrapper or a newly allocated packet. A filled
 * wrapper joins the back of the loaded queue and PopFirstLoadedPacketWrapper takes it in FIFO
 * order. Releasing unreferences the packet data and moves the wrapper to the free list, and
 * Dispose frees packets in both lists.
 */
using System.Collections.Generic;
using FFmpeg.AutoGen;

namespace PeldaRia.Video.FFmpeg {
    unsafe public class PacketCache {
        /// <summary>
        /// Pointer types can't be generic type arguments, so this wrapper is what lets a packet
        /// pointer sit in a List.
        /// </summary>
        public class AVPacketWrapper {
            public AVPacket* p;

        }
        private readonly List<AVPacketWrapper> loadedPackets;
        private readonly List<AVPacketWrapper> releasedPackets;
        private readonly object lockObject = new object();

        public int LoadedCount => loadedPackets.Count;

        public PacketCache() {
            loadedPackets = new List<AVPacketWrapper>();
            releasedPackets = new List<AVPacketWrapper>();
        }

        public AVPacketWrapper AllocPacketWrapper() {
            lock (lockObject) {
                AVPacketWrapper packetWrapper;
                // Takes the most recently released wrapper from the end of the list, so removal
                // shifts nothing; only an empty free list allocates a new packet.
                if (releasedPackets.Count > 0) {
                    var index = releasedPackets.Count - 1;
                    packetWrapper = releasedPackets[index];
                    releasedPackets.RemoveAt(index);
                } else {
                    packetWrapper = new AVPacketWrapper();
                    packetWrapper.p = ffmpeg.av_packet_alloc();
                }
                return packetWrapper;
            }
        }

        public void ReleasePacketWrapper(AVPacketWrapper packetWrapper) {
            lock (lockObject) {
                // Unref drops the packet's data but keeps the packet itself, so AllocPacketWrapper
                // can hand it out again.
                ffmpeg.av_packet_unref(packetWrapper.p);
                releasedPackets.Add(packetWrapper);
            }
        }

        public void PushLastLoadedPacketWrapper(AVPacketWrapper packetWrapper) {
            lock (lockObject) {
                loadedPackets.Add(packetWrapper);
            }
        }
        public AVPacketWrapper PopFirstLoadedPacketWrapper() {
            lock (lockObject) {
                // An empty queue returns null at once rather than waiting.
                if (loadedPackets.Count == 0)
                    return null;
                var packetWrapper = loadedPackets[0];
                loadedPackets.RemoveAt(0);
                return packetWrapper;
            }
        }

        public void ReleaseAllLoadedPackets() {
            lock (lockObject) {
                foreach (var packetWrapper in loadedPackets) {
                    ffmpeg.av_packet_unref(packetWrapper.p);
                    releasedPackets.Add(packetWrapper);
                }
                loadedPackets.Clear();
            }
        }

        public void Dispose() {
            lock (lockObject) {
                // Only wrappers held in one of the two lists are freed here; a wrapper a caller
                // still holds is not.
                foreach (var packetWrapper in loadedPackets) {
                    ffmpeg.av_packet_unref(packetWrapper.p);
                    ffmpeg.av_free(packetWrapper.p);
                }
                loadedPackets.Clear();
                foreach (var packetWrapper in releasedPackets) {
                    ffmpeg.av_packet_unref(packetWrapper.p);
                    ffmpeg.av_free(packetWrapper.p);
                }
                releasedPackets.Clear();
            }
        }
    }
}
