/*
 * Streams an HLS video through FFmpeg: a dedicated loading thread opens the decoder and fills a
 * PacketCache with compressed packets, while the owner calls DoDecodeOnMainThread to decode
 * packets up to TargetFrame and Render to draw the latest frame into an output texture. Both sides
 * share vsd, vfc, packetCache and the seek flags. Every few seconds the loader compares cache fill
 * against thresholds to step the HLS quality up or down, and it seeks when TargetFrame drifts far
 * from the decoded FrameIndex. Hardware decoding (D3D11 or DX2) yields GPU surfaces drawn through
 * textures, with software RGB24 conversion as fallback. OpenVideo must run first; it tears down
 * any previous session before starting a new loading thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using UnityEngine;
using PeldaRia.Video.FFmpeg;
using PeldaRia.Utils;
using PeldaRia.UI.Controller;
using FFmpeg.AutoGen;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    public class FFmpegFrameProviderHLS : MonoBehaviourWithLog, IFrameProvider
    {
        /// <summary>
        /// Seconds that must pass since the last quality change before automatic quality control in
        /// Load judges the cache again.
        /// </summary>
        private const float HLSQualityCheckIntervalInSec = 5;
        /// <summary>
        /// Packet counts in the cache: below the low mark with no growth since the previous check
        /// steps quality down, above the high mark with no shrinkage steps it up. MaxBufferSize
        /// caps how many packets Load keeps loaded.
        /// </summary>
        private const int HLSLowBufferSize = 300;
        private const int HLSHighBufferSize = 590;
        public const int MaxBufferSize = 600;
        /// <summary>
        /// Shader property IDs resolved once for the YUV-to-RGB material used by the D3D11 render
        /// path.
        /// </summary>
        private struct ShaderID
        {
            public static int chromaTexture = Shader.PropertyToID("_ChromaTexture");
            public static int lumaTexture = Shader.PropertyToID("_LumaTexture");
        }
        private static List<Thread> allTimeThreads = new List<Thread>();
        private VideoStreamDecoderHLS vsd = null;
        private VideoFrameConverterHLS vfc = null;
        Thread loadingThread = null;
        bool debug = false;
        string videoUrlToDecode = null;
        bool isWin7 = false;
        /// <summary>
        /// Static, so FFmpeg binary registration, the quitting hook and the Windows 7 check run
        /// only in the first OpenVideo call of the process.
        /// </summary>
        static bool firstInit = true;
        /// <summary>
        /// Stop handshake: AbortThreadNicely raises abortThreadsNicely, and the loading thread
        /// answers by setting loadingThreadAbortedNicely when it leaves its loop.
        /// </summary>
        bool abortThreadsNicely = false;
        bool loadingThreadAbortedNicely = false;
        /// <summary>
        /// Cache fill recorded at the previous quality check; Load compares against it to tell
        /// whether the buffer is growing or draining.
        /// </summary>
        private int PrevPacketsCount { get; set; }        
        public PacketCache packetCache;
        private FFmpegThreadsMonitor ffmpegThreadsMonitor = null;
        Texture2D FrameTex = null;
        /// <summary>
        /// GPU textures and materials keyed by the decoder's DecodeId, built lazily in Render and
        /// dropped when the frame size changes or the session is cleaned.
        /// </summary>
        Dictionary<int, Texture2D> ChromaTex = new Dictionary<int, Texture2D>();
        Dictionary<int, Texture2D> LumaTex = new Dictionary<int, Texture2D>();
        public Vector2Int FrameSize { get; private set; }
        /// <summary>
        /// Index of the newest decoded frame; -1 means nothing has been decoded since open or
        /// cleanup.
        /// </summary>
        public int FrameIndex { get; private set; } = -1;
        public bool HWAccelerated => targetHwAcceleration != VideoStreamDecoder.GPUProcessingType.None;
        public bool FirstFrameRecieved { get; private set; }
        public float TargetFrame { get; set; }
        public float RecommendedPlaybackSpeed { get; set; }
        private Dictionary<int, Material> matDecode = new Dictionary<int, Material>();
        public bool NeedFlip { get; private set; } = true;
        public bool Debug
        {
            get
            {
                return (log.IsDebugEnabled && debug);
            }
            set
            {
                debug = value;
            }
        }
        VideoStreamDecoder.GPUProcessingType targetHwAcceleration;
        /// <summary>
        /// True when no loading thread runs or the monitor has flagged loading as frozen; that flag
        /// only changes when the monitor's CheckThreads is called.
        /// </summary>
        public bool NeedReset
        {
            get
            {
                return (loadingThread == null || (ffmpegThreadsMonitor != null && ffmpegThreadsMonitor.IsLoadingFreezed()));
            }
        }

        public int GetCacheLoadedCount()
        {
            return packetCache.LoadedCount;
        }

        public int GetQualitiesCount()
        {
            if (vsd != null)
                return vsd.videoQualityStreams.Count;
            return 0;
        }

        /// <summary>
        /// Load also resets this when the decoder's current quality index changes, which includes
        /// the first Load call because prevQuality starts at -1.
        /// </summary>
        DateTime lastQualityChange = DateTime.MinValue;        

        /// <summary>
        /// Requests one step higher quality only when no switch is pending (current equals target).
        /// In software decoding the ceiling is the last stream index before the first stream taller
        /// than PreferedVideoQuality; with hardware decoding every stream is allowed. Example:
        /// heights 360, 720, 1080, 1440 and preference 1080 give ceiling index 2, so current 1
        /// targets 2 and current 2 stays at 2.
        /// </summary>
        public unsafe void QualityUp()
        {
            if (vsd != null && vsd.QualityIndexCurrent == vsd.QualityIndexTarget)
            {
                int maxQualityHeight = 0;
                if (!HWAccelerated)
                {
                    for (int i = 0; i < vsd.videoQualityStreams.Count; i++)
                    {
                        AVStream* s = (AVStream*)vsd.videoQualityStreams[i];
                        if (s->codecpar->height > PreferedVideoQuality)
                            break;
                        maxQualityHeight = i;
                    }
                }
                else                
                    maxQualityHeight = vsd.videoQualityStreams.Count - 1; 
                
                vsd.QualityIndexTarget = Math.Min(maxQualityHeight, vsd.QualityIndexCurrent + 1);
                log.Info($"Quality Up requested current:{vsd.QualityIndexCurrent} target:{vsd.QualityIndexTarget}");
                lastQualityChange = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Requests one step lower quality, clamped at index 0, again only when no switch is
        /// pending.
        /// </summary>
        public void QualityDown()
        {
            if (vsd != null && vsd.QualityIndexCurrent == vsd.QualityIndexTarget)
            {
                vsd.QualityIndexTarget = Math.Max(0, vsd.QualityIndexCurrent - 1);
                log.Info($"Quality down requested current:{vsd.QualityIndexCurrent} target:{vsd.QualityIndexTarget}");
                lastQualityChange = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Any running session is torn down before the URL and PacketCache are replaced, so the new
        /// loading thread starts from a clean decoder state.
        /// </summary>
        public void OpenVideo(string videoUrl)
        {
            if (firstInit)
            {
                FFmpegHelper.RegisterFFmpegBinaries();
                Application.quitting += Application_quitting;
                log.Info("FFmpeg libs folder: " + ffmpeg.RootPath);
                log.Info("FFmpeg version info: " + ffmpeg.av_version_info());
                if (SystemInfo.operatingSystem.ToLower().StartsWith("windows 7"))          
                    isWin7 = true;
                targetHwAcceleration = isWin7 ? VideoStreamDecoder.GPUProcessingType.DX2 : VideoStreamDecoder.GPUProcessingType.D3D11;
                firstInit = false;
            }
            // Recomputed on every open so a fallback to software decoding from the previous video
            // does not carry over.
            targetHwAcceleration = isWin7 ? VideoStreamDecoder.GPUProcessingType.DX2 : VideoStreamDecoder.GPUProcessingType.D3D11;
            if (ffmpegThreadsMonitor == null)
                ffmpegThreadsMonitor = new FFmpegThreadsMonitor();
            if (loadingThread != null)
            {
                AbortThreadsAndClean();                
            }
            videoUrlToDecode = videoUrl;
            packetCache = new PacketCache();
            FirstFrameRecieved = false;
            // Foreground thread at highest priority; it runs WorkThreadRun until asked to stop or
            // replaced.
            loadingThread = new Thread(WorkThreadRun);
            loadingThread.Priority = System.Threading.ThreadPriority.Highest;
            loadingThread.IsBackground = false;
            loadingThread.Start();            
        }        

        private void Application_quitting()
        {
            AbortThreadsAndClean();
        }

        /// <summary>
        /// Clearing the URL first makes a loading thread that has not reached its check return at
        /// once. After the polite stop, remaining threads are aborted, then decoder, converter, GPU
        /// caches, frame state, monitor timers and packet cache are released.
        /// </summary>
        private void AbortThreadsAndClean()
        {
            videoUrlToDecode = null;
            AbortThreadNicely();
            foreach (var thread in allTimeThreads)
                if (thread.ThreadState != ThreadState.Stopped)
                    thread.Abort();
            allTimeThreads.Clear();
            loadingThread = null;

            if (vsd != null)
                vsd.Dispose();
            if (vfc != null)
                vfc.Dispose();
            vsd = null;
            vfc = null;
            ChromaTex.Clear();
            LumaTex.Clear();
            matDecode.Clear();
            FrameTex = null;
            FrameSize = Vector2Int.zero;
            FrameIndex = -1;
            ffmpegThreadsMonitor?.Reset();
            packetCache?.Dispose();
        }

        /// <summary>
        /// Polls ten times at 100 ms, about one second, for the loading thread to acknowledge the
        /// stop, returning false with a warning if it did not. Both flags are cleared afterwards so
        /// a later thread is not told to stop.
        /// </summary>
        private bool AbortThreadNicely()
        {
            if (loadingThread == null)
                return true;
            loadingThreadAbortedNicely = false;
            abortThreadsNicely = true;
            for (int i=0;i < 10;i++)
            {
                Thread.Sleep(100);
                if (this.loadingThread == null || loadingThreadAbortedNicely == true)
                    break;
            }
            bool success = loadingThread == null || loadingThreadAbortedNicely == true;
            if (!success)
                log.Warn("Aborting of video threads wasn't success !");
            loadingThreadAbortedNicely = false;
            abortThreadsNicely = false;
            return success;
        }

        public event Action<int> OnFrameDecoded;

        /// <summary>
        /// Decoding runs on the caller's thread while loading runs on loadingThread; both work on
        /// the same packetCache.
        /// </summary>
        public void DoDecodeOnMainThread()
        {
            if (vsd != null)
                Decode(packetCache);            
        }

        /// <summary>
        /// Index of the last frame drawn by Render; used to skip redundant draws and to count
        /// dropped frames.
        /// </summary>
        private int lastRenderedIndex = -1;

        /// <summary>
        /// Pinging on entry and after every loop turn lets the monitor detect a Load call that
        /// blocks longer than its freeze period.
        /// </summary>
        void WorkThreadRun()
        {
            ffmpegThreadsMonitor.PingFromLoadingThread();
            if (string.IsNullOrEmpty(videoUrlToDecode))
                return;
            DecoderInitializationCheck(Thread.CurrentThread);
            try {
                // Exits when a stop is requested or loadingThread no longer refers to this thread,
                // so a superseded thread ends on its own. Without a decoder it only sleeps 20 ms
                // per turn.
                while (!abortThreadsNicely && loadingThread == Thread.CurrentThread)
                {
                    if (vsd == null)
                        Thread.Sleep(20);                    
                    else
                    {                        
                        Load(packetCache);
                        Thread.Sleep(1);
                    }
                    ffmpegThreadsMonitor.PingFromLoadingThread();
                }
            } catch (Exception e)
            {
                log.Warn("Loading thread terminated reason: " + e.Message);
            }            
            // Only the current thread acknowledges, so a superseded thread cannot satisfy a newer
            // AbortThreadNicely wait.
            if (loadingThread == Thread.CurrentThread)
                loadingThreadAbortedNicely = true;            
        }

        /// <summary>
        /// Tries the current hardware target first; if that yields no decoder and no stop was
        /// requested, retries with software decoding and warns if that also fails.
        /// </summary>
        private void DecoderInitializationCheck(Thread localThread)
        {
            if (vsd == null)
            {
                InitializeDecoder(out vsd, out vfc, localThread);
                if (vsd == null && !ShouldAbortInitialisation(localThread))
                {
                    targetHwAcceleration = VideoStreamDecoder.GPUProcessingType.None;
                    InitializeDecoder(out vsd, out vfc, localThread);
                }
                if (vsd == null && !ShouldAbortInitialisation(localThread))
                    log.Warn("unable to create video decoder");                
            }
        }

        public bool ShouldAbortInitialisation(Thread localThread)
        {
            return (abortThreadsNicely || loadingThread != localThread);
        }
                
        /// <summary>
        /// Leaves both outputs null on failure or abort; ThreadAbortException is rethrown rather
        /// than logged. On success the stream whose height equals PreferedVideoQuality becomes the
        /// initial target, and an RGB24 converter of the same size is created only for software
        /// decoding.
        /// </summary>
        private unsafe void InitializeDecoder(out VideoStreamDecoderHLS threadVsd, out VideoFrameConverterHLS threadVfc, Thread localThread)
        {
            threadVsd = null;
            threadVfc = null;
            log.Info($"initializing ffmpeg decoder target HW accleration:{targetHwAcceleration}...");

            try
            {
                var decoder = new VideoStreamDecoderHLS(videoUrlToDecode, targetHwAcceleration,this,localThread,PreferedVideoQuality);
                log.Info($"loaded ffmpeg decoder with hw acceleration:{decoder.GPUProcessing} video size w:{decoder.FrameSize.x} h:{decoder.FrameSize.y}");
                for (int i = 0; i < decoder.videoQualityStreams.Count; i++)
                {
                    AVStream* s = (AVStream*)decoder.videoQualityStreams[i];
                    if (s->codecpar->height == PreferedVideoQuality)
                    {
                        decoder.QualityIndexTarget = i;
                        break;
                    }
                }
                // An abort during the decoder's construction discards the result so a superseded
                // thread does not install its decoder.
                if (ShouldAbortInitialisation(localThread))
                    return;
                threadVsd = decoder;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exception)
            {
                if (!ShouldAbortInitialisation(localThread))
                    log.Warn(exception, "Cannot load HW decoderwith acceleration: " + targetHwAcceleration);
                return;
            }

            vsd = threadVsd;

            var frameSize = vsd.FrameSize;
            var sourcePixelFormat = vsd.PixelFormat;
            var destinationSize = frameSize;
            var destinationPixelFormat = AVPixelFormat.AV_PIX_FMT_RGB24;

            if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.None)
                threadVfc = new VideoFrameConverterHLS(frameSize, sourcePixelFormat, destinationSize, destinationPixelFormat);
            vfc = threadVfc;

            log.Info("codec name: " + vsd.CodecName);
            var info = vsd.GetContextInfo();
            info.ToList().ForEach(x => log.Info($"{x.Key} = {x.Value}"));
        }

        /// <summary>
        /// On a mismatch between requested and actual GPU mode, releases decoder, converter and GPU
        /// caches and lowers targetHwAcceleration one step, D3D11 to DX2 to None, for the next
        /// initialization.
        /// </summary>
        private void HwAccelerationCheck(ref VideoStreamDecoderHLS threadVsd, ref VideoFrameConverterHLS threadVfc)
        {
            if (threadVsd == null)
                return;
            if (threadVsd.TargetGPUProcessing != threadVsd.GPUProcessing)
            {
                log.Info($"Not supported HW acceleration on decoder {threadVsd.TargetGPUProcessing}");
                if (threadVsd != null)
                    threadVsd.Dispose();
                if (threadVfc != null)
                    threadVfc.Dispose();
                threadVsd = null;
                threadVfc = null;
                ChromaTex.Clear();
                LumaTex.Clear();
                matDecode.Clear();
                FrameTex = null;

                if (targetHwAcceleration == VideoStreamDecoder.GPUProcessingType.D3D11)
                    targetHwAcceleration = VideoStreamDecoder.GPUProcessingType.DX2;
                else if (targetHwAcceleration == VideoStreamDecoder.GPUProcessingType.DX2)
                    targetHwAcceleration = VideoStreamDecoder.GPUProcessingType.None;

            }
        }

        public Texture RenderByReference(Texture newReferenceTexture)
        {
            return newReferenceTexture;
        }

        public static readonly object LockObject = new object();

        public bool AutoQualityControlEnabled { get; set; } = true;        
        public int PreferedVideoQuality { get; set; } = 1080;
        int prevQuality = -1;

        /// <summary>
        /// Called once per loading-loop turn: reseeks on large drift, applies quality control, then
        /// loads at most one packet.
        /// </summary>
        public unsafe void Load(PacketCache threadPacketCache)
        {
            if (vsd == null)
                return;
            log.Debug($"Loading loop frameIndex:{FrameIndex} targetFrame:{TargetFrame}");
            float targetFrame = TargetFrame;
            // Seeks when the target is more than 150 frames ahead or more than 5 behind, but only
            // once a frame has been decoded since the last seek and allowSeeking is set. Example:
            // FrameIndex 100 seeks for target 251 or 94, not for 250 or 95.
            if (!vsd.Seeking && targetFrame > FrameIndex + 150 && decodedAfterSeek && allowSeeking)
            {
                Seek();
            }
            else if (!vsd.Seeking && targetFrame < FrameIndex - 5 && decodedAfterSeek && allowSeeking)
            {
                Seek();
            }
            // A newly active quality restarts the check interval and sets the reference count 100
            // below the current fill, at least 10. Example: 450 loaded packets give a reference of
            // 350.
            if (vsd.QualityIndexCurrent != prevQuality)
            {
                prevQuality = vsd.QualityIndexCurrent;
                PrevPacketsCount = Math.Max(10, threadPacketCache.LoadedCount - 100);
                lastQualityChange = DateTime.UtcNow;
            }
            var qualityChangeDelta = DateTime.UtcNow.Subtract(lastQualityChange);
            // Example: with reference 250 and 200 packets the buffer is low and not growing, so
            // quality steps down; with reference 580 and 595 packets it steps up. Whenever no step
            // up happens the current count becomes the new reference, including after a step down.
            if (qualityChangeDelta.TotalSeconds > HLSQualityCheckIntervalInSec && AutoQualityControlEnabled)
            {
                
                int packets = threadPacketCache.LoadedCount;
                if (packets < HLSLowBufferSize)
                {
                    if (packets <= PrevPacketsCount)
                        QualityDown();
                }

                if (packets > HLSHighBufferSize && packets >= PrevPacketsCount)
                    QualityUp();
                else
                    PrevPacketsCount = packets;
            }
            else if (!AutoQualityControlEnabled)
            {
                if (FrameSize.y != PreferedVideoQuality)
                {
                    for (int i = 0; i < vsd.videoQualityStreams.Count; i++)
                    {
                        AVStream* s = (AVStream*)vsd.videoQualityStreams[i];
                        if (s->codecpar->height == PreferedVideoQuality)
                        {
                            vsd.QualityIndexTarget = i;
                            break;
                        }
                    }
                }
            }
    

            // A wrapper that fails to load goes back to the cache and the thread yields 1 ms.
            if (threadPacketCache.LoadedCount < MaxBufferSize)
            {
                var newPacket = threadPacketCache.AllocPacketWrapper();
                if (vsd.TryLoadNextPacket(newPacket))
                {
                    threadPacketCache.PushLastLoadedPacketWrapper(newPacket);
                }
                else
                {
                    threadPacketCache.ReleasePacketWrapper(newPacket);
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Set once a frame with index 1 or more is decoded; Load does not seek before that.
        /// </summary>
        bool allowSeeking = false;

        /// <summary>
        /// Pops and decodes packets so FrameIndex catches up with TargetFrame, at most 30 per call
        /// and never more than are loaded.
        /// </summary>
        public void Decode(PacketCache threadPacketCache)
        {
            if (vsd == null)
                return;            
            int loadedPacketsInCache = threadPacketCache.LoadedCount;
            if (loadedPacketsInCache == 0)
            {
                log.Debug($"Decoding loop frameIndex:{FrameIndex} targetFrame:{TargetFrame} cache:empty");
                return;
            }            
            log.Debug($"Decoding loop frameIndex:{FrameIndex} targetFrame:{TargetFrame} cache:{loadedPacketsInCache}");
            // If the decoded frame is ahead of the target by less than 100 frames, nothing is
            // decoded until playback catches up.
            if (!vsd.Seeking && FirstFrameRecieved && TargetFrame < FrameIndex && TargetFrame > FrameIndex - 100)
                return;
            // Example: target 100 and FrameIndex 95 give 6 packets. A result below -10, meaning
            // the target is more than 11 frames behind, decodes 2 instead.
            int packetsToDecode = Math.Min(30,(int)TargetFrame - FrameIndex + 1);
            if (packetsToDecode < -10)
                packetsToDecode = 2;
            if (packetsToDecode > loadedPacketsInCache)
                packetsToDecode = loadedPacketsInCache;

            // Right after a seek nothing is decoded until at least 2 packets are wanted and
            // available, and then exactly 2.
            if (!decodedAfterSeek && packetsToDecode < 2)
                return;
            if (!decodedAfterSeek)
                packetsToDecode = 2;

            // All but the last two packets are decoded with skip set, and each wrapper returns to
            // the cache in finally even when decoding throws. Example: 6 packets skip indices 0 to
            // 3 and fully decode 4 and 5.
            for (int i = 0; i < packetsToDecode; i++)
            {
                var packetWrapper = threadPacketCache.PopFirstLoadedPacketWrapper();
                if (packetWrapper == null)
                    return;
                try
                {
                    DecodeLoadedPacket(packetWrapper, i < packetsToDecode-2);                    
                    decodedAfterSeek = true;
                }
                finally
                {
                    threadPacketCache.ReleasePacketWrapper(packetWrapper);
                }
            }            
        }

        bool decodedAfterSeek = false;

        /// <summary>
        /// Updates FrameSize, FrameIndex and FirstFrameRecieved, then raises OnFrameDecoded. Any
        /// failure other than a thread abort stops and cleans the whole session unless a stop was
        /// already requested.
        /// </summary>
        unsafe private void DecodeLoadedPacket(PacketCache.AVPacketWrapper packetWrapper, bool skip)
        {
            try
            {
                AVStream* videoStream = *(vsd._pFormatContext->streams + packetWrapper.p->stream_index);
                var streamSize = new Vector2Int(videoStream->codecpar->width, videoStream->codecpar->height);
                if (vsd.TryDecodeLoadedPacket(packetWrapper, out AVFrame frame, skip))
                {
                    log.Debug($"Decoded index:{vsd.FrameIndex} targetFrame:{TargetFrame} size:{streamSize}");
                    if (vsd != null)
                    {
                        var prevFrameSize = FrameSize;
                        FrameSize = new Vector2Int(frame.width, frame.height);

                        // The decoder ended in a GPU mode other than requested: a fall back to
                        // software switches both targets to None and creates the RGB24 converter,
                        // while any other mismatch leaves this frame unused.
                        if (vsd.GPUProcessing != vsd.TargetGPUProcessing)
                        {
                            if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.None)
                            {
                                vsd.TargetGPUProcessing = VideoStreamDecoder.GPUProcessingType.None;
                                targetHwAcceleration = VideoStreamDecoder.GPUProcessingType.None;
                                var frameSize = vsd.FrameSize;
                                var sourcePixelFormat = vsd.PixelFormat;
                                var destinationSize = frameSize;
                                var destinationPixelFormat = AVPixelFormat.AV_PIX_FMT_RGB24;
                                vfc = new VideoFrameConverterHLS(frameSize, sourcePixelFormat, destinationSize, destinationPixelFormat);
                            }
                            else
                            { return; }
                        }


                        if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.None)
                        {
                            // The converter is rebuilt whenever the decoder's pixel format or the
                            // frame size differs from what it was built for.
                            if (vfc.SourcePixelFormat != vsd.PixelFormat || vfc.sz != FrameSize)
                            {
                                log.Info($"new converted creating, Different format recieved from decoder {vsd.PixelFormat}");
                                var frameSize = vsd.FrameSize;
                                var sourcePixelFormat = vsd.PixelFormat;
                                var destinationFrameSize = frameSize;
                                var destinationPixelFormat = AVPixelFormat.AV_PIX_FMT_RGB24;
                                vfc.Dispose();
                                vfc = new VideoFrameConverterHLS(frameSize, sourcePixelFormat, destinationFrameSize, destinationPixelFormat);
                            }
                            var bframe = vfc.Convert(frame, vsd.FrameIndex);
                            FrameIndex = bframe.FrameIndex;                            
                            FirstFrameRecieved = true;
                        }
                        else
                        {
                            FrameIndex = vsd.FrameIndex;
                            // External GPU textures were made at the old size, so a size change
                            // drops them and their materials for Render to rebuild.
                            if (prevFrameSize != FrameSize)
                            {
                                ChromaTex.Clear();
                                LumaTex.Clear();                                
                                matDecode.Clear();
                                FrameTex = null;
                            }
                            FirstFrameRecieved = true;
                        }
                    }
                    if (FrameIndex >= 1)
                        allowSeeking = true;
                    OnFrameDecoded(FrameIndex);
                }                                             
            }
             catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                if (!abortThreadsNicely)
                {
                    log.Warn("Error during ffmpeg frames decoding " + e.Message);
                    StopPlayback();
                }
            }                        
        }

        /// <summary>
        /// Clears decodedAfterSeek so Decode waits for fresh packets, drops every loaded packet
        /// from the old position, then asks the decoder to seek to TargetFrame.
        /// </summary>
        private void Seek()
        {            
            if (vsd == null)
                return;            
            decodedAfterSeek = false;
            packetCache.ReleaseAllLoadedPackets();            
            vsd.Seek((int)TargetFrame);            
        }

        public int DroppedFrames = 0;

        /// <summary>
        /// Draws only when FrameIndex changed; the gap goes into DroppedFrames, so rendering 13
        /// after 10 adds 2.
        /// </summary>
        public void Render(Texture outputTexture)
        {
            if (vsd == null)
                return;
            if (lastRenderedIndex == FrameIndex)
                return;
            if (lastRenderedIndex != -1)
                DroppedFrames += FrameIndex - lastRenderedIndex - 1;
            if (vsd.GPUProcessing != VideoStreamDecoder.GPUProcessingType.None)
            {
                // D3D11 frames come as luma (R8) and chroma (RG16) surfaces per DecodeId; external
                // textures and a YUV-to-RGB material are created once per id and blitted into the
                // RenderTexture from CreateOutputTexture.
                if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.D3D11)
                {
                    var id = vsd.DecodeId;
                    if (!ChromaTex.ContainsKey(id))
                    {
                        ChromaTex.Add(id, Texture2D.CreateExternalTexture(FrameSize.x, FrameSize.y, TextureFormat.RG16, false, false, vsd.chromaSrcPtr[id]));
                        LumaTex.Add(id, Texture2D.CreateExternalTexture(FrameSize.x, FrameSize.y, TextureFormat.R8, false, false, vsd.lumaSrcPtr[id]));
                    }
                    if (!matDecode.ContainsKey(id))
                    {
                        var mat = new Material(Shader.Find("Hidden/Sydenor/WinVideoPlayer/YUVtoRGB"));
                        mat.SetTexture(ShaderID.chromaTexture, ChromaTex[id]);
                        mat.SetTexture(ShaderID.lumaTexture, LumaTex[id]);
                        matDecode.Add(id, mat);
                    }
                    if (outputTexture!=null)
                        Graphics.Blit(null, (RenderTexture)outputTexture, matDecode[id]);
                }
                else
                {
                    // Other hardware modes expose one BGRA surface, wrapped once and then blitted
                    // each frame.
                    if (FrameTex==null)
                    {
                        FrameTex = Texture2D.CreateExternalTexture(FrameSize.x, FrameSize.y, TextureFormat.BGRA32, false, false, vsd.frameSrcPtr);
                    }
                    if (outputTexture != null)
                        Graphics.Blit(FrameTex, (RenderTexture)outputTexture);
                }
                lastRenderedIndex = FrameIndex;
                return;
            }            
            if (vfc == null)
                return;            
            // Holds the converter's render lock and returns if it is already disposed before
            // copying its last buffered frame into the Texture2D.
            lock (vfc.RenderThLock)
            {
                if (vfc.Disposed)
                    return;
                var bframe = vfc.lastBufferFrame;
                if (bframe != null)
                {
                    vfc.ConvertTexture((Texture2D)outputTexture, bframe);
                    log.Debug($"Rendered frameIndex:{FrameIndex} (targetFrame:{TargetFrame} )");
                }
            }            
        }
        
        private void StopPlayback()
        {
            AbortThreadsAndClean();
        }

        private void OnDestroy()
        {
            StopPlayback();
        }

        /// <summary>
        /// Matches Render: a RenderTexture as blit target for hardware modes, an RGB24 Texture2D
        /// for software conversion, and null before a decoder exists.
        /// </summary>
        public Texture CreateOutputTexture()
        {
            if (vsd == null)
                return null;
            if (vsd.GPUProcessing != VideoStreamDecoder.GPUProcessingType.None)
                return new RenderTexture(FrameSize.x, FrameSize.y, 1);
            return new Texture2D(FrameSize.x, FrameSize.y, TextureFormat.RGB24, false, false);
        }

    }
}
