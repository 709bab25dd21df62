using FFmpeg.AutoGen;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Video.SydenorVideoPlayer;
using PeldaRia.Video.SydenorVideoPlayer.TextureConveyor;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

namespace PeldaRia.Video.FFmpeg
{
    /// <summary>
    /// Decodes a single video stream and can hand frames to a native rendering plugin.
    /// </summary>
    public sealed class VideoStreamDecoder : IVideoStreamDecoder, IDisposable
    {
        [DllImport("VideoWinRenderingPlugin", EntryPoint = "PluginUpdateFrameTextureD3D11")]
        private static extern void PluginUpdateFrameTextureD3D11(nint texAddr, uint textureIndex);

        [DllImport("VideoWinRenderingPlugin", EntryPoint = "PluginUpdateFrameTextureDX2")]
        private static extern void PluginUpdateFrameTextureDX2(nint texAddr);

        [DllImport("VideoWinRenderingPlugin", EntryPoint = "PluginCleanFrameTexture")]
        private static extern void PluginCleanFrameTexture();

        [DllImport("VideoWinRenderingPlugin", EntryPoint = "PluginGetLumaTexId")]
        private static extern void PluginGetLumaTexId(nint lumaAddr);

        [DllImport("VideoWinRenderingPlugin", EntryPoint = "PluginGetChromaTexId")]
        private static extern void PluginGetChromaTexId(nint chromaAddr);

        [DllImport("VideoWinRenderingPlugin", EntryPoint = "PluginGetFrameTexId")]
        private static extern void PluginGetFrameTexId(nint chromaAddr);

        private unsafe readonly AVCodecContext* _pCodecContext;

        private unsafe readonly AVFormatContext* _pFormatContext;

        private readonly int _streamIndex;

        private unsafe readonly AVFrame* _pFrame;

        private unsafe readonly AVPacket* _pPacket;

        private DateTime lastLoadRequest;

        private bool packetLoadingInProgress;

        private const double FrameRate = 29.97;

        private FFmpegFrameProvider ffmpegFrameProvider;

        private Thread localThread;

        private bool is_seeked;

        /// <summary>
        /// Stops a blocking read that has run for more than 10 seconds, or stops when the frame
        /// provider asks to abort initialisation on this thread.
        /// </summary>
        private bool ShouldInterrupt()
        {
            if (packetLoadingInProgress && (DateTime.UtcNow.Subtract(lastLoadRequest).TotalSeconds > 10.0))
            {
                return true;
            }

            return (ffmpegFrameProvider.ShouldAbortInitialisation(localThread));
        }

        /// <summary>
        /// Passed to FFmpeg as the interrupt callback; opaque must be a GCHandle to this decoder
        /// that stays allocated while the format context is in use. A nonzero return aborts the
        /// current blocking call.
        /// </summary>
        public static unsafe int InterruptCallback(void* opaque)
        {
            GCHandle handle = GCHandle.FromIntPtr((IntPtr)opaque);

            VideoStreamDecoder target = (VideoStreamDecoder)handle.Target;
            var shouldInterrupt = target.ShouldInterrupt();

            return shouldInterrupt ? 1 : 0;
        }

        public string CodecName { get; }

        public Vector2Int FrameSize { get; private set; }

        public AVPixelFormat PixelFormat { get; private set; }

        public int FrameIndex { get; private set; }

        public AVHWDeviceType HWDeviceType { get; private set; }

        public bool Seeking { get; private set; }

        public VideoStreamDecoder.GPUProcessingType GPUProcessing { get; private set; }

        public VideoStreamDecoder.GPUProcessingType TargetGPUProcessing { get; set; }

        public IntPtr chromaSrcPtr { get; private set; }

        public IntPtr frameSrcPtr { get; private set; }

        public IntPtr lumaSrcPtr { get; private set; }

        public enum GPUProcessingType
        {
            None = 0,
            DX2,
            D3D11
        }

        /// <summary>
        /// Reads packets until one belongs to this decoder's stream. Returns false at end of stream
        /// or on interrupt; any other error throws.
        /// </summary>
        public unsafe bool TryLoadNextPacket(PacketCache.AVPacketWrapper packetWrapper)
        {
            do
            {
                // The timestamp and the flag bracket the blocking read so that ShouldInterrupt can
                // measure how long it has taken.
                lastLoadRequest = DateTime.UtcNow;
                packetLoadingInProgress = true;
                int error = ffmpeg.av_read_frame(_pFormatContext, packetWrapper.p);
                packetLoadingInProgress = false;

                if (error == ffmpeg.AVERROR_EOF) return false;
                if (error == FFmpegHelper.AVERROR_EXIT)
                {
                    Seeking = false;
                    return false;
                }

                FFmpegHelper.ThrowExceptionIfError(error);
            } while (packetWrapper.p->stream_index != _streamIndex);

            Seeking = false;
            return true;
        }

        public unsafe IReadOnlyDictionary<string, string> GetContextInfo()
        {
            AVDictionaryEntry* tag = null;
            var result = new Dictionary<string, string>();
            // An empty key with IGNORE_SUFFIX matches every entry; passing the previous tag moves
            // on to the next one. A duplicate key would make Add throw.
            while ((tag = ffmpeg.av_dict_get(_pFormatContext->metadata, "", tag, ffmpeg.AV_DICT_IGNORE_SUFFIX)) != null)
            {
                var key = Marshal.PtrToStringAnsi((IntPtr)tag->key);
                var value = Marshal.PtrToStringAnsi((IntPtr)tag->value);
                result.Add(key, value);
            }

            return result;
        }

        public unsafe void Dispose()
        {
            // Skips cleanup while a read is in progress; in that case nothing is freed and a later
            // call is needed.
            if (packetLoadingInProgress) return;

            ffmpeg.av_frame_unref(_pFrame);
            ffmpeg.av_free(_pFrame);

            ffmpeg.av_packet_unref(_pPacket);
            ffmpeg.av_free(_pPacket);

            ffmpeg.avcodec_close(_pCodecContext);
            var pFormatContext = _pFormatContext;
            ffmpeg.avformat_close_input(&pFormatContext);

            if (GPUProcessing != VideoStreamDecoder.GPUProcessingType.None)
            {
                PluginCleanFrameTexture();
            }
        }
    }
}
