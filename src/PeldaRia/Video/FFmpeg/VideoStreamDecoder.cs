/*
 * Opens one video source with FFmpeg and decodes its best video stream, either in software or
 * through a D3D11VA or DXVA2 device. Each frame's timestamp is turned into a frame index at 29.97
 * frames a second. Packets are read either by the caller, through TryLoadNextPacket and then
 * TryDecodeLoadedPacket, or internally by TryDecodeNextFrame. Both paths end in TakeFrame, which
 * also hands hardware frames to a native rendering plugin and reads back its texture pointers.
 * Blocking reads can be cut short by an FFmpeg interrupt callback that reaches this object through
 * a GCHandle.
 */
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
    public sealed class VideoStreamDecoder : IVideoStreamDecoder, IDisposable
    {
        /// <summary>
        /// Native plugin entry points; each Get call is given the address of a local nint, and that
        /// nint is read afterwards as the texture pointer.
        /// </summary>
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

        /// <summary>
        /// Set just before each av_read_frame; ShouldInterrupt measures the 10-second limit from
        /// this time.
        /// </summary>
        private DateTime lastLoadRequest;

        /// <summary>
        /// True only while av_read_frame runs; Dispose skips all cleanup while it is set.
        /// </summary>
        private bool packetLoadingInProgress;

        /// <summary>
        /// Assumed frame rate for every conversion between frames and timestamps, whatever the
        /// stream's own rate.
        /// </summary>
        private const double FrameRate = 29.97;

        private FFmpegFrameProvider ffmpegFrameProvider;

        private Thread localThread;

        private bool is_seeked;

        /// <summary>
        /// Asks FFmpeg to abort a blocking read once it has run for more than 10 seconds, or when
        /// the frame provider asks to abort for localThread.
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
        /// opaque must be the IntPtr of a GCHandle to this decoder, as allocated in the
        /// constructor; a non-zero return tells FFmpeg to stop the blocking call.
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

        /// <summary>
        /// The requested acceleration; GPUProcessing is what the constructor actually obtained, and
        /// it is the one that decides the decoding path.
        /// </summary>
        public VideoStreamDecoder.GPUProcessingType TargetGPUProcessing { get; set; }

        /// <summary>
        /// Texture pointers last read back from the plugin: luma and chroma for D3D11, frameSrcPtr
        /// for DXVA2. They stay zero until a hardware frame has been taken.
        /// </summary>
        public IntPtr chromaSrcPtr { get; private set; }

        public IntPtr frameSrcPtr { get; private set; }

        public IntPtr lumaSrcPtr { get; private set; }

        /// <summary>
        /// Normal handle that keeps this decoder reachable while its IntPtr serves as the interrupt
        /// callback's opaque value.
        /// </summary>
        private GCHandle selfHandle;

        /// <summary>
        /// Kept in a field so the delegate object stays referenced for as long as the decoder does.
        /// </summary>
        private AVIOInterruptCB_callback interruptCallback;

        /// <summary>
        /// Opens the video at url and its best video stream's decoder. With a target acceleration
        /// other than None the decoder is given a D3D11VA or DXVA2 device; when that device
        /// cannot be created, GPUProcessing stays None (the provider then falls back). A failed
        /// open throws.
        /// </summary>
        public unsafe VideoStreamDecoder(string url, GPUProcessingType targetGPUProcessing, FFmpegFrameProvider frameProvider, Thread thread)
        {
            ffmpegFrameProvider = frameProvider;
            localThread = thread;
            TargetGPUProcessing = targetGPUProcessing;

            selfHandle = GCHandle.Alloc(this);
            interruptCallback = InterruptCallback;
            _pFormatContext = FFmpegHelper.OpenInput(url, interruptCallback, selfHandle);

            AVCodec* codec = null;
            // Also sets codec to the decoder FFmpeg picked for that stream, which is used below to
            // allocate and open the codec context.
            _streamIndex = ffmpeg.av_find_best_stream(_pFormatContext, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0).ThrowExceptionIfError();
            _pCodecContext = ffmpeg.avcodec_alloc_context3(codec);
            ffmpeg.avcodec_parameters_to_context(_pCodecContext, _pFormatContext->streams[_streamIndex]->codecpar).ThrowExceptionIfError();

            // Must run before avcodec_open2, because that call is when the decoder picks up
            // hw_device_ctx.
            GPUProcessing = VideoStreamDecoder.CreateHardwareDevice(_pCodecContext, targetGPUProcessing, out var hardwareDeviceType);
            HWDeviceType = hardwareDeviceType;

            ffmpeg.avcodec_open2(_pCodecContext, codec, null).ThrowExceptionIfError();

            CodecName = ffmpeg.avcodec_get_name(codec->id);
            FrameSize = new Vector2Int(_pCodecContext->width, _pCodecContext->height);
            PixelFormat = _pCodecContext->pix_fmt;

            // _pPacket is used only by TryDecodeNextFrame; TryDecodeLoadedPacket takes the
            // caller's packet.
            _pPacket = ffmpeg.av_packet_alloc();
            _pFrame = ffmpeg.av_frame_alloc();
        }

        /// <summary>
        /// Creates the D3D11 or DXVA2 device the target processing asks for on the codec context;
        /// when it can't be created the decoder stays software-only (None).
        /// </summary>
        internal static unsafe GPUProcessingType CreateHardwareDevice(AVCodecContext* codecContext, GPUProcessingType target, out AVHWDeviceType deviceType)
        {
            // Stays NONE on every path that returns None, so HWDeviceType and GPUProcessing always
            // agree.
            deviceType = AVHWDeviceType.AV_HWDEVICE_TYPE_NONE;
            if (target == GPUProcessingType.None)
            {
                return GPUProcessingType.None;
            }

            // Any target other than None and D3D11, which is DX2, asks for DXVA2.
            var candidate = target == GPUProcessingType.D3D11
                ? AVHWDeviceType.AV_HWDEVICE_TYPE_D3D11VA
                : AVHWDeviceType.AV_HWDEVICE_TYPE_DXVA2;
            // On success, the new device reference is stored directly in the codec context's
            // hw_device_ctx.
            if (ffmpeg.av_hwdevice_ctx_create(&codecContext->hw_device_ctx, candidate, null, null, 0) < 0)
            {
                return GPUProcessingType.None;
            }

            deviceType = candidate;
            return target;
        }

        /// <summary>
        /// Moves the stream to the key frame at or before the given frame (at 29.97 frames a
        /// second) and drops what the decoder holds; the next loaded packet ends the seek.
        /// </summary>
        public unsafe void Seek(int frame)
        {
            var timeBase = _pFormatContext->streams[_streamIndex]->time_base;
            // Converts frame to seconds and then to stream time-base units: frame 300 with time
            // base 1/90000 gives 300 / 29.97 * 90000 = 900,900.
            long timestamp = (long)(frame / FrameRate * timeBase.den / timeBase.num);
            Seeking = true;
            is_seeked = true;
            ffmpeg.av_seek_frame(_pFormatContext, _streamIndex, timestamp, ffmpeg.AVSEEK_FLAG_BACKWARD).ThrowExceptionIfError();
            // Drops the frames and packets still inside the decoder, so no frame from before the
            // seek comes out after it.
            ffmpeg.avcodec_flush_buffers(_pCodecContext);
        }

        /// <summary>
        /// Sends a loaded packet to the decoder and takes a frame if one is ready; false when the
        /// decoder needs more packets. With GPU processing the frame's texture is handed to the
        /// rendering plugin and the plugin's texture pointers are read back.
        /// </summary>
        public unsafe bool TryDecodeLoadedPacket(PacketCache.AVPacketWrapper packetWrapper, out AVFrame frame)
        {
            // Releases the previous frame's buffers, so an AVFrame returned by the last call must
            // not be used past this point.
            ffmpeg.av_frame_unref(_pFrame);
            ffmpeg.avcodec_send_packet(_pCodecContext, packetWrapper.p).ThrowExceptionIfError();
            return TakeFrame(out frame);
        }

        /// <summary>
        /// Reads packets of this stream and decodes them until a frame comes out; false at end of
        /// stream or on interrupt.
        /// </summary>
        public unsafe bool TryDecodeNextFrame(out AVFrame frame)
        {
            ffmpeg.av_frame_unref(_pFrame);
            var packetWrapper = new PacketCache.AVPacketWrapper { p = _pPacket };
            while (true)
            {
                // Clears the previous packet before each read; packets of other streams are
                // already released inside TryLoadNextPacket.
                ffmpeg.av_packet_unref(_pPacket);
                if (!TryLoadNextPacket(packetWrapper))
                {
                    frame = default;
                    return false;
                }

                ffmpeg.avcodec_send_packet(_pCodecContext, _pPacket).ThrowExceptionIfError();
                if (TakeFrame(out frame))
                {
                    return true;
                }
            }
        }

        private unsafe bool TakeFrame(out AVFrame frame)
        {
            // EAGAIN means the decoder needs more input and EOF means it is drained; both just
            // mean no frame this time.
            int error = ffmpeg.avcodec_receive_frame(_pCodecContext, _pFrame);
            if (error == ffmpeg.AVERROR(ffmpeg.EAGAIN) || error == ffmpeg.AVERROR_EOF)
            {
                frame = default;
                return false;
            }
            error.ThrowExceptionIfError();

            var timeBase = _pFormatContext->streams[_streamIndex]->time_base;
            // Converts the timestamp to a frame index, the reverse of Seek: 900,900 at 1/90000 is
            // 10.01 s, and times 29.97 that is 299.9997, rounded to 300.
            FrameIndex = (int)Math.Round(_pFrame->best_effort_timestamp * (double)timeBase.num / timeBase.den * FrameRate);
            is_seeked = false;

            if (GPUProcessing != GPUProcessingType.None)
            {
                // Held on the decoder object itself while the plugin pointers change, so code that
                // locks the decoder reads them as one set.
                lock (this)
                {
                    UpdatePluginTextures();
                }
            }

            // A shallow copy that shares _pFrame's buffers, which the next decode call releases.
            frame = *_pFrame;
            return true;
        }

        /// <summary>
        /// D3D11VA frames carry the texture in data[0] and its array index in data[1]; DXVA2
        /// frames carry the surface in data[3].
        /// </summary>
        private unsafe void UpdatePluginTextures()
        {
            if (GPUProcessing == GPUProcessingType.D3D11)
            {
                // The plugin is told about the new texture first; the luma and chroma pointers are
                // read only after that.
                PluginUpdateFrameTextureD3D11((nint)_pFrame->data[0], (uint)_pFrame->data[1]);
                nint luma = 0;
                nint chroma = 0;
                PluginGetLumaTexId((nint)(&luma));
                PluginGetChromaTexId((nint)(&chroma));
                lumaSrcPtr = luma;
                chromaSrcPtr = chroma;
            }
            else
            {
                PluginUpdateFrameTextureDX2((nint)_pFrame->data[3]);
                nint texture = 0;
                PluginGetFrameTexId((nint)(&texture));
                frameSrcPtr = texture;
            }
        }

        /// <summary>
        /// Numeric values are None 0, DX2 1 and D3D11 2.
        /// </summary>
        public enum GPUProcessingType
        {
            None = 0,
            DX2,
            D3D11
        }

        /// <summary>
        /// Reads until a packet of the decoded stream arrives, releasing packets of other streams.
        /// End of stream returns false and leaves Seeking as it was; an interrupt returns false and
        /// clears Seeking; any other error throws. Success clears Seeking, which is how a pending
        /// seek ends.
        /// </summary>
        public unsafe bool TryLoadNextPacket(PacketCache.AVPacketWrapper packetWrapper)
        {
            bool otherStream;
            do
            {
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
                otherStream = packetWrapper.p->stream_index != _streamIndex;
                if (otherStream) ffmpeg.av_packet_unref(packetWrapper.p);
            } while (otherStream);

            Seeking = false;
            return true;
        }

        public unsafe IReadOnlyDictionary<string, string> GetContextInfo()
        {
            AVDictionaryEntry* tag = null;
            var result = new Dictionary<string, string>();
            // An empty key with AV_DICT_IGNORE_SUFFIX matches every entry, so passing the previous
            // tag back walks the whole metadata dictionary. Dictionary.Add throws
            // ArgumentException if a key repeats.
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
            // While a read is in progress, this call frees nothing and leaves everything
            // allocated.
            if (packetLoadingInProgress) return;

            ffmpeg.av_frame_unref(_pFrame);
            ffmpeg.av_free(_pFrame);

            ffmpeg.av_packet_unref(_pPacket);
            ffmpeg.av_free(_pPacket);

            ffmpeg.avcodec_close(_pCodecContext);
            // avformat_close_input needs the address of a pointer it can set to null, which a
            // readonly field cannot provide, so a local copy is passed.
            var pFormatContext = _pFormatContext;
            ffmpeg.avformat_close_input(&pFormatContext);

            if (GPUProcessing != VideoStreamDecoder.GPUProcessingType.None)
            {
                PluginCleanFrameTexture();
            }
        }
    }
}
