/*
 * Decodes one video track from an HLS source that offers several video variants of the same
 * content, and switches between those variants while playing. All video streams of the input are
 * kept in videoQualityStreams; QualityIndexCurrent and QualityIndexTarget are positions in that
 * list, and setting QualityIndexTarget starts a switch. TryLoadNextPacket drives the switch by
 * changing each stream's discard flag, so the demuxer delivers only the streams still needed. It
 * holds packets back until the current variant reaches a key frame, seeks the target variant to
 * that point, and waits for the target's own key frame. Each decoded frame's DecodeId, the variant
 * position, picks the plugin's texture pair.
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
    public sealed class VideoStreamDecoderHLS : IVideoStreamDecoder, IDisposable
    {
        [DllImport("VideoWinRenderingPluginHLS", EntryPoint = "PluginUpdateFrameTextureD3D11")]
        private static extern bool PluginUpdateFrameTextureD3D11(nint texAddr, uint textureIndex, int texId);

        [DllImport("VideoWinRenderingPluginHLS", EntryPoint = "PluginUpdateFrameTextureDX2")]
        private static extern void PluginUpdateFrameTextureDX2(nint texAddr);

        [DllImport("VideoWinRenderingPluginHLS", EntryPoint = "PluginCleanFrameTexture")]
        private static extern void PluginCleanFrameTexture();

        [DllImport("VideoWinRenderingPluginHLS", EntryPoint = "PluginGetLumaTexId")]
        private static extern void PluginGetLumaTexId(nint lumaAddr, int texId);

        [DllImport("VideoWinRenderingPluginHLS", EntryPoint = "PluginGetChromaTexId")]
        private static extern void PluginGetChromaTexId(nint chromaAddr, int texId);

        [DllImport("VideoWinRenderingPluginHLS", EntryPoint = "PluginGetFrameTexId")]
        private static extern void PluginGetFrameTexId(nint chromaAddr);


        private unsafe readonly AVCodecContext* _pCodecContext;

        /// <summary>
        /// Public here; the variant streams in videoQualityStreams are pointers into this context's
        /// streams.
        /// </summary>
        public unsafe readonly AVFormatContext* _pFormatContext;

        private readonly int _streamIndex;

        private unsafe AVFrame* _pFrame;

        private DateTime lastLoadRequest;

        private bool packetLoadingInProgress;

        /// <summary>
        /// AVStream pointers of every video stream, in input order; a list position differs from
        /// AVStream.index whenever non-video streams come first.
        /// </summary>
        public List<IntPtr> videoQualityStreams;

        private unsafe HLSContext* hls;

        private const double FrameRate = 29.97;

        /// <summary>
        /// Position in videoQualityStreams of the variant now being delivered.
        /// </summary>
        public int QualityIndexCurrent { get; set; }

        /// <summary>
        /// Position of the variant to switch to; a switch runs while this differs from
        /// QualityIndexCurrent.
        /// </summary>
        public int QualityIndexTarget { get; set; }

        private bool is_seeked;

        /// <summary>
        /// True while packets wait for a key frame of the current variant: at start, after a seek,
        /// and at the beginning of a switch.
        /// </summary>
        private bool wait_for_key_current;

        /// <summary>
        /// Set on the first packet read while a switch is pending; cleared when the switch
        /// completes or when current and target match.
        /// </summary>
        private bool qualityChangeStarted;

        private int frameOffset;

        // Dts of the current stream key frame, kept across calls until the target key frame arrives.
        private long key_frame_dts;

        private FFmpegFrameProviderHLS ffmpegFrameProvider;

        private Thread localThread;

        /// <summary>
        /// Same rule as in VideoStreamDecoder: abort a read running for more than 10 seconds, or
        /// when the provider asks to abort for localThread.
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
        /// opaque must be the IntPtr of the GCHandle allocated in the constructor; a non-zero
        /// return stops FFmpeg's blocking call.
        /// </summary>
        public static unsafe int InterruptCallback(void* opaque)
        {
            GCHandle handle = GCHandle.FromIntPtr((IntPtr)opaque);

            VideoStreamDecoderHLS target = (VideoStreamDecoderHLS)handle.Target;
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
       
        /// <summary>
        /// Luma and chroma texture pointers per DecodeId, filled only when the D3D11 plugin reports
        /// a successful update.
        /// </summary>
        public Dictionary<int, nint> chromaSrcPtr { get; private set; }

        public nint frameSrcPtr { get; private set; }

        public Dictionary<int, nint> lumaSrcPtr { get; private set; }

        /// <summary>
        /// Reads the next packet and decides whether to deliver it. True delivers the packet. False
        /// at end of stream or on interrupt leaves it empty, while false after a successful read
        /// holds it back because of a key-frame wait or a variant switch. It also sets every
        /// variant's discard flag for the reads that follow.
        /// </summary>
        public unsafe bool TryLoadNextPacket(PacketCache.AVPacketWrapper packetWrapper)
        {
            AVStream* video_current = (AVStream*)videoQualityStreams[QualityIndexCurrent];
            AVStream* video_target = (AVStream*)videoQualityStreams[QualityIndexTarget];
            // The first pass does not unref the packet; each later pass releases the packet just
            // read from a stream that is neither current nor target.
            bool packetSkipped = false;
            do
            {
                if (packetSkipped)
                {
                    ffmpeg.av_packet_unref(packetWrapper.p);
                }
                packetSkipped = true;
                lastLoadRequest = DateTime.UtcNow;
                packetLoadingInProgress = true;
                int error = ffmpeg.av_read_frame(_pFormatContext, packetWrapper.p);
                packetLoadingInProgress = false;

                if (error == ffmpeg.AVERROR_EOF)
                {
                    // At end of stream, a pending switch to a lower list position takes effect at
                    // once, a switch to a higher one stays pending, and only the current variant
                    // is left enabled.
                    if (QualityIndexCurrent > QualityIndexTarget)
                    {
                        log.Info($"changing of quality terminated");
                        QualityIndexCurrent = QualityIndexTarget;
                    }

                    for (int i = 0; i < videoQualityStreams.Count; i++)
                    {
                        AVStream* videoStream = (AVStream*)videoQualityStreams[i];
                        if (i == QualityIndexCurrent)
                        {
                            videoStream->discard = AVDiscard.AVDISCARD_NONE;
                        }
                        else
                        {
                            videoStream->discard = AVDiscard.AVDISCARD_ALL;
                        }
                    }

                    Seeking = false;
                    return false;
                }

                if (error == FFmpegHelper.AVERROR_EXIT)
                {
                    Seeking = false;
                    log.Warn($"stream interrupted");
                    return false;
                }

                FFmpegHelper.ThrowExceptionIfError(error);
            } while (packetWrapper.p->stream_index != video_current->index &&
                     packetWrapper.p->stream_index != video_target->index);

            // dropPacket set to true means the packet is delivered (return true); discardCurrent
            // and discardTarget say which of the two variants the demuxer should skip from now on.
            bool dropPacket = false;
            bool discardCurrent = false;
            bool discardTarget = false;

            if (QualityIndexCurrent != QualityIndexTarget)
            {
                // First packet of a switch: wait for a key frame of the current variant and stop
                // reading the target.
                if (!qualityChangeStarted)
                {
                    log.Info("quality change started");
                    wait_for_key_current = true;
                    qualityChangeStarted = true;
                    
                    discardCurrent = false;
                    discardTarget = true;
                }

                if (packetWrapper.p->stream_index == video_target->index)
                {
                    // After the current key frame, the target is read and the current variant
                    // skipped; target packets are held back until a target key frame arrives.
                    if (!wait_for_key_current)
                    {
                        dropPacket = false;
                        discardCurrent = true;
                        discardTarget = false;
                        //if target si keyframme, that switch
                        if (packetWrapper.p->flags == 1 && packetWrapper.p->dts >= key_frame_dts - 10)
                        {
                            // flags == 1 means the key flag and no other flag is set. The key
                            // frame may come up to 10 time-base units before the recorded current
                            // dts: with key_frame_dts 900,900, dts 900,895 switches and 900,880
                            // does not. Once accepted, it is delivered and the target becomes
                            // current.
                            log.Info("key frame recieved target - switched");
                            dropPacket = true;
                            discardTarget = true;
                            discardCurrent = false;
                            QualityIndexCurrent = QualityIndexTarget;
                            video_current = video_target;
                            qualityChangeStarted = false;
                        }
                    }
                    else
                    {
                        // Target packets read before the current key frame are held back, and the
                        // target stays skipped.
                        dropPacket = false;
                        discardCurrent = false;
                        discardTarget = true;
                    }
                }
                else if (packetWrapper.p->stream_index == video_current->index)
                {
                    if (wait_for_key_current)
                    {
                        // While waiting, current packets are still delivered, so playback
                        // continues until the switch point.
                        dropPacket = true;
                        discardCurrent = false;
                        discardTarget = true;
                    }
                    else
                    {
                        // Current packets arriving after the switch point are held back, and the
                        // current variant is skipped.
                        dropPacket = false;
                        discardCurrent = true;
                        discardTarget = false;

                    }

                    // The current key frame is the switch point. It is held back, its dts is
                    // recorded, and the target stream is seeked to that dts with flag 1
                    // (AVSEEK_FLAG_BACKWARD), so the target resumes at a key frame at or before
                    // it.
                    if (packetWrapper.p->flags == 1 && wait_for_key_current)
                    {
                        dropPacket = false;
                        
                        key_frame_dts = packetWrapper.p->dts;
                        ffmpeg.av_seek_frame(_pFormatContext, video_target->index, packetWrapper.p->dts,
                            1
                        );
                        log.Info("key frame recieved current");
                        wait_for_key_current = false;
                        discardCurrent = true;
                        discardTarget = false;
                        
                    }
                }
            }
            else
            {
                // No switch pending: nothing is delivered until a key frame arrives after start or
                // a seek, and from then on every packet is.
                if (wait_for_key_current && packetWrapper.p->flags == 1)
                {
                    log.Info("key frame revieved - waiting done");
                    wait_for_key_current = false;
                }

                if (!wait_for_key_current)
                {
                    dropPacket = true;
                }

                discardCurrent = false;
                qualityChangeStarted = false;
            }

            // Current and target stay enabled unless flagged, and every other variant is skipped;
            // when both positions are equal, the current rule is checked first and decides.
            for (int i = 0; i < videoQualityStreams.Count; i++)
            {
                AVStream* videoStream = (AVStream*)videoQualityStreams[i];
                if (i == QualityIndexCurrent && !discardCurrent)
                {
                    videoStream->discard = AVDiscard.AVDISCARD_NONE;
                }
                else if (i == QualityIndexTarget && !discardTarget)
                {
                    videoStream->discard = AVDiscard.AVDISCARD_NONE;
                }
                else
                {
                    videoStream->discard = AVDiscard.AVDISCARD_ALL;
                }
            }

            if (!dropPacket)
            {
                return false;
            }

            // Only a delivered packet ends a seek; held-back packets leave Seeking set.
            Seeking = false;
            return true;
        }

        private GCHandle selfHandle;

        private AVIOInterruptCB_callback interruptCallback;

        /// <summary>
        /// Opens the HLS playlist at url with all its video variants. The variant whose height is
        /// preferredQuality (else the best stream) becomes current and target, the others are
        /// discarded, and decoding waits for its first key frame. With a target acceleration other
        /// than None the decoder is given a D3D11VA or DXVA2 device; when that device cannot be
        /// created, GPUProcessing stays None. A failed open throws.
        /// </summary>
        public unsafe VideoStreamDecoderHLS(string url, VideoStreamDecoder.GPUProcessingType targetGPUProcessing, FFmpegFrameProviderHLS frameProvider, Thread thread, int preferredQuality)
        {
            ffmpegFrameProvider = frameProvider;
            localThread = thread;
            TargetGPUProcessing = targetGPUProcessing;
            chromaSrcPtr = new Dictionary<int, nint>();
            lumaSrcPtr = new Dictionary<int, nint>();

            selfHandle = GCHandle.Alloc(this);
            interruptCallback = InterruptCallback;
            _pFormatContext = FFmpegHelper.OpenInput(url, interruptCallback, selfHandle);

            AVCodec* codec = null;
            _streamIndex = ffmpeg.av_find_best_stream(_pFormatContext, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0).ThrowExceptionIfError();

            videoQualityStreams = new List<IntPtr>();
            // QualityIndexCurrent ends as the list position of the last video stream that is
            // either the best stream or has height preferredQuality. With variants 360, 720 (best)
            // and 1080, preferredQuality 1080 gives 2; preferredQuality 360 gives 1, because the
            // best stream comes later.
            for (int i = 0; i < _pFormatContext->nb_streams; i++)
            {
                AVStream* stream = _pFormatContext->streams[i];
                if (stream->codecpar->codec_type != AVMediaType.AVMEDIA_TYPE_VIDEO)
                {
                    continue;
                }
                if (i == _streamIndex || stream->codecpar->height == preferredQuality)
                {
                    QualityIndexCurrent = videoQualityStreams.Count;
                }
                videoQualityStreams.Add((IntPtr)stream);
            }
            QualityIndexTarget = QualityIndexCurrent;
            // Only the current variant is read from the start; the others are discarded until a
            // switch.
            for (int i = 0; i < videoQualityStreams.Count; i++)
            {
                ((AVStream*)videoQualityStreams[i])->discard = i == QualityIndexCurrent ? AVDiscard.AVDISCARD_NONE : AVDiscard.AVDISCARD_ALL;
            }
            // Packets are held back until the current variant's first key frame.
            wait_for_key_current = true;

            // The decoder found for the best stream is opened with the chosen variant's
            // parameters.
            _pCodecContext = ffmpeg.avcodec_alloc_context3(codec);
            ffmpeg.avcodec_parameters_to_context(_pCodecContext, ((AVStream*)videoQualityStreams[QualityIndexCurrent])->codecpar).ThrowExceptionIfError();

            // Must run before avcodec_open2, because that call is when the decoder picks up
            // hw_device_ctx.
            GPUProcessing = VideoStreamDecoder.CreateHardwareDevice(_pCodecContext, targetGPUProcessing, out var hardwareDeviceType);
            HWDeviceType = hardwareDeviceType;

            ffmpeg.avcodec_open2(_pCodecContext, codec, null).ThrowExceptionIfError();

            CodecName = ffmpeg.avcodec_get_name(codec->id);
            FrameSize = new Vector2Int(_pCodecContext->width, _pCodecContext->height);
            PixelFormat = _pCodecContext->pix_fmt;
            // No packet is kept here; TryDecodeNextFrame allocates its own.
            _pFrame = ffmpeg.av_frame_alloc();
        }

        /// <summary>
        /// Moves the current variant to the key frame at or before the given frame (at 29.97
        /// frames a second), drops what the decoder holds and waits for the next key frame; the
        /// next delivered packet ends the seek.
        /// </summary>
        public unsafe void Seek(int frame)
        {
            AVStream* stream = (AVStream*)videoQualityStreams[QualityIndexCurrent];
            // Timestamp in the current variant's time base: frame 300 at 1/90000 gives 900,900.
            long timestamp = (long)(frame / FrameRate * stream->time_base.den / stream->time_base.num);
            Seeking = true;
            is_seeked = true;
            // TryLoadNextPacket then holds packets back until a key frame of the current variant
            // arrives.
            wait_for_key_current = true;
            ffmpeg.av_seek_frame(_pFormatContext, stream->index, timestamp, ffmpeg.AVSEEK_FLAG_BACKWARD).ThrowExceptionIfError();
            // Drops frames still inside the decoder, so none from before the seek comes out.
            ffmpeg.avcodec_flush_buffers(_pCodecContext);
        }

        /// <summary>
        /// Sends a delivered packet to the decoder and takes a frame if one is ready; false when
        /// the decoder needs more packets, or when skip is set (the frame is decoded as a
        /// reference only and not handed on).
        /// </summary>
        public unsafe bool TryDecodeLoadedPacket(PacketCache.AVPacketWrapper packetWrapper, out AVFrame frame, bool skip)
        {
            // Releases the previous frame's buffers; a frame returned earlier must not be used
            // past this point.
            ffmpeg.av_frame_unref(_pFrame);
            ffmpeg.avcodec_send_packet(_pCodecContext, packetWrapper.p).ThrowExceptionIfError();
            // The packet's own stream supplies the time base, since during a switch packets come
            // from either variant.
            if (!TakeFrame(packetWrapper.p->stream_index, out frame))
            {
                return false;
            }
            // With skip, FrameIndex, FrameSize and DecodeId are still updated, but the plugin
            // textures are not.
            if (skip)
            {
                frame = default;
                return false;
            }

            UpdatePluginTextures();
            return true;
        }

        /// <summary>
        /// Reads and decodes delivered packets until a frame comes out; false at end of stream or
        /// on interrupt.
        /// </summary>
        public unsafe bool TryDecodeNextFrame(out AVFrame frame)
        {
            // A fresh packet for each call, freed in finally on every exit, including exceptions.
            var packetWrapper = new PacketCache.AVPacketWrapper { p = ffmpeg.av_packet_alloc() };
            try
            {
                while (true)
                {
                    ffmpeg.av_packet_unref(packetWrapper.p);
                    if (!TryLoadNextPacket(packetWrapper))
                    {
                        // End of stream and interrupt leave the packet empty; a packet held back
                        // by a quality switch or a wait for a key frame has data.
                        if (packetWrapper.p->size == 0)
                        {
                            frame = default;
                            return false;
                        }
                        continue;
                    }
                    if (TryDecodeLoadedPacket(packetWrapper, out frame, false))
                    {
                        return true;
                    }
                }
            }
            finally
            {
                var packet = packetWrapper.p;
                ffmpeg.av_packet_free(&packet);
            }
        }

        private unsafe bool TakeFrame(int streamIndex, out AVFrame frame)
        {
            int error = ffmpeg.avcodec_receive_frame(_pCodecContext, _pFrame);
            if (error == ffmpeg.AVERROR(ffmpeg.EAGAIN) || error == ffmpeg.AVERROR_EOF)
            {
                frame = default;
                return false;
            }
            error.ThrowExceptionIfError();

            // Frame index at 29.97 frames a second: best_effort_timestamp 900,900 at 1/90000 is
            // 10.01 s, which gives 300.
            var timeBase = _pFormatContext->streams[streamIndex]->time_base;
            FrameIndex = (int)Math.Round(_pFrame->best_effort_timestamp * (double)timeBase.num / timeBase.den * FrameRate);
            // Taken from each frame, because variants can differ in size.
            FrameSize = new Vector2Int(_pFrame->width, _pFrame->height);
            // Set to the current variant position when the frame is received; UpdatePluginTextures
            // keys the plugin surfaces with it.
            DecodeId = QualityIndexCurrent;
            is_seeked = false;
            // A shallow copy that shares _pFrame's buffers until the next decode call unrefs them.
            frame = *_pFrame;
            return true;
        }

        /// <summary>
        /// D3D11VA frames carry the texture in data[0] and its array index in data[1] and go to
        /// the plugin's surface pair for DecodeId; DXVA2 frames carry the surface in data[3].
        /// </summary>
        private unsafe void UpdatePluginTextures()
        {
            if (GPUProcessing == VideoStreamDecoder.GPUProcessingType.None)
            {
                return;
            }

            // Held on the decoder object, so the pointer dictionaries and frameSrcPtr change as
            // one step for code that locks the decoder.
            lock (this)
            {
                if (GPUProcessing == VideoStreamDecoder.GPUProcessingType.D3D11)
                {
                    // Pointers are read back only when the plugin reports success; otherwise the
                    // entry for DecodeId keeps its last values, or stays absent.
                    if (PluginUpdateFrameTextureD3D11((nint)_pFrame->data[0], (uint)_pFrame->data[1], DecodeId))
                    {
                        nint luma = 0;
                        nint chroma = 0;
                        PluginGetLumaTexId((nint)(&luma), DecodeId);
                        PluginGetChromaTexId((nint)(&chroma), DecodeId);
                        lumaSrcPtr[DecodeId] = luma;
                        chromaSrcPtr[DecodeId] = chroma;
                    }
                }
                else
                {
                    PluginUpdateFrameTextureDX2((nint)_pFrame->data[3]);
                    nint texture = 0;
                    PluginGetFrameTexId((nint)(&texture));
                    frameSrcPtr = texture;
                }
            }
        }

        public int DecodeId { get; private set; }

        private static ILogger log = SydenorLogger.GetLogger();


        public unsafe IReadOnlyDictionary<string, string> GetContextInfo()
        {
            AVDictionaryEntry* tag = null;
            var result = new Dictionary<string, string>();
            // Walks every metadata entry as in VideoStreamDecoder; a repeated key makes
            // Dictionary.Add throw.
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

            ffmpeg.avcodec_close(_pCodecContext);
            // A local copy is used because avformat_close_input sets the pointer it is given to
            // null, and the field is readonly.
            var pFormatContext = _pFormatContext;
            ffmpeg.avformat_close_input(&pFormatContext);

            if (GPUProcessing != VideoStreamDecoder.GPUProcessingType.None)
            {
                PluginCleanFrameTexture();
            }
        }
    }

}
