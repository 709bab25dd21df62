/*
 * Plays a video through FFmpeg on two worker threads and hands the frames to Unity textures.
 * OpenVideo starts a loading thread that reads packets into a shared PacketCache and seeks when
 * TargetFrame drifts away. It also starts a decoding thread that creates the decoder, steps its
 * graphics-card mode down from D3D11 to DX2 to None when the decoder reports a different mode, and
 * decodes the cached packets. In graphics-card modes Render wraps the decoder's native surfaces as
 * external textures and blits them. With None, decoded frames are converted into a buffered list
 * that Render consumes under the converter's lock. Each worker stops once it has been replaced or
 * the stop flag is raised, and AbortThreadsAndClean, run on reopen, quit or destroy, then releases
 * the decoder, converter, textures and cache.
 */
using FFmpeg.AutoGen;

using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Video.FFmpeg;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// Render calls Unity graphics APIs, so it runs on Unity's main thread, while the two worker
    /// threads write FrameIndex, FrameSize and FirstFrameRecieved.
    /// </summary>
    public class FFmpegFrameProvider : MonoBehaviourWithLog, IFrameProvider
    {
        /// <summary>
        /// Shader property IDs are looked up once, so Render's SetTexture calls need no string
        /// lookups.
        /// </summary>
        private struct ShaderID
        {
            public static int chromaTexture = Shader.PropertyToID("_ChromaTexture");
            public static int lumaTexture = Shader.PropertyToID("_LumaTexture");
        }

        /// <summary>
        /// Holds every worker thread this provider started since the last cleanup.
        /// AbortThreadsAndClean interrupts the ones still alive and then empties the list.
        /// </summary>
        private List<Thread> allTimeThreads = new List<Thread>();

        /// <summary>
        /// The decoder mode asked for next. HwAccelerationCheck and DecodeLoadedPacket lower it,
        /// and only OpenVideo's first-init block sets it otherwise, so a step down lasts for the
        /// rest of the provider's life.
        /// </summary>
        private VideoStreamDecoder.GPUProcessingType targetHwAcceleration = VideoStreamDecoder.GPUProcessingType.D3D11;
        /// <summary>
        /// Static, so the block it guards in OpenVideo runs once per process, for whichever
        /// provider opens a video first.
        /// </summary>
        private static bool firstInit = true;


        #region Frame provider implementation
        public bool HWAccelerated { get => targetHwAcceleration != VideoStreamDecoder.GPUProcessingType.None; }
        public Vector2Int FrameSize { get; private set; }
        /// <summary>
        /// -1 means there is no frame yet. In None mode it is the index Render looks for next in
        /// bufferedFrames; in graphics-card modes it is the decoder's latest frame index.
        /// </summary>
        public int FrameIndex { get; private set; } = -1;
        public bool NeedFlip { get; private set; } = true;
        public bool FirstFrameRecieved { get; private set; }
        /// <summary>
        /// The playback position in frames. Load seeks when it leaves the window around FrameIndex,
        /// Decode waits while a graphics-card frame is ahead of it, and Render drops buffered
        /// frames below it.
        /// </summary>
        public float TargetFrame { get; set; }
        public float RecommendedPlaybackSpeed { get; set; }

        public bool Debug
        {
            get
            {
                // Debug output needs both the logger's debug level and this flag.
                return log.IsDebugEnabled && debug;
            }
            set
            {
                debug = value;
            }
        }

        public bool NeedReset
        {
            get
            {
                // True when a worker reference has been cleared, for example after a decoder
                // error, or when the monitor sees a worker stop pinging. It tells the caller to
                // reopen the video.
                return loadingThread == null || (ffmpegThreadsMonitor != null && ffmpegThreadsMonitor.IsLoadingFreezed()) ||
                    decodingThread == null || (ffmpegThreadsMonitor != null && ffmpegThreadsMonitor.IsDecodingFreezed());

            }
        }
        #endregion

        /// <summary>
        /// Converted frames waiting for Render in None mode. The decoding thread writes them and
        /// Render reads them, both under vfc.RenderThLock.
        /// </summary>
        private readonly List<VideoFrameConverter.BufferFrame> bufferedFrames = new List<VideoFrameConverter.BufferFrame>();
        private VideoStreamDecoder vsd;
        private VideoFrameConverter vfc;
        private Thread loadingThread;
        private Thread decodingThread;
        private bool debug;

        private string videoUrlToDecode = null;
        private bool isWin7;
        /// <summary>
        /// The stop flag read by both worker loops. AbortThreadNicely raises it, and each worker
        /// answers through its own AbortedNicely flag.
        /// </summary>
        private bool abortThreadsNicely = false;
        private bool loadingThreadAbortedNicely = false;
        private bool decodingThreadAbortedNicely = false;

        /// <summary>
        /// Replaced on each OpenVideo. The workers keep the instance they started with, so a new
        /// pair of workers never shares packets with an older one.
        /// </summary>
        PacketCache packetCache;
        BufferTrendMonitor trendMonitor;
        FFmpegThreadsMonitor ffmpegThreadsMonitor;


        public void OpenVideo(string videoUrl)
        {
            if (firstInit)
            {
                FFmpegHelper.RegisterFFmpegBinaries();

                log.Info(string.Format("FFmpeg libs folder: {0}", ffmpeg.RootPath));
                log.Info(string.Format("FFmpeg version info: {0}", ffmpeg.av_version_info()));

                // On Windows 7 the first mode tried is DX2; other systems start with D3D11.
                if (SystemInfo.operatingSystem.ToLower().StartsWith("windows 7"))
                {
                    isWin7 = true;
                }


                targetHwAcceleration = isWin7 ? VideoStreamDecoder.GPUProcessingType.DX2 : VideoStreamDecoder.GPUProcessingType.D3D11;
                firstInit = false;
            }

            // Each provider stops its own threads when the program quits; the handler is added
            // once per provider.
            Application.quitting -= Application_quitting;
            Application.quitting += Application_quitting;

            // The monitors are created once and afterwards only reset, by AbortThreadsAndClean and
            // by each worker when it starts.
            if (trendMonitor == null)
            {
                trendMonitor = new BufferTrendMonitor(1000);
            }

            if (ffmpegThreadsMonitor == null)
            {
                ffmpegThreadsMonitor = new FFmpegThreadsMonitor();
            }

            // A running pair is stopped and every resource freed before the new URL is stored,
            // because the cleanup clears videoUrlToDecode.
            if (loadingThread != null || decodingThread != null)
            {
                AbortThreadsAndClean();
            }


            videoUrlToDecode = videoUrl;

            packetCache = new PacketCache();

            FirstFrameRecieved = false;

            // Both workers are foreground threads, so a running pair keeps the process alive until
            // it is stopped; the quitting handler stops it.
            loadingThread = new Thread(LoadingThreadRun);
            loadingThread.Priority = System.Threading.ThreadPriority.Highest;
            loadingThread.IsBackground = false;
            loadingThread.Start();

            decodingThread = new Thread(DecodingThreadRun);
            decodingThread.Priority = System.Threading.ThreadPriority.Highest;
            decodingThread.IsBackground = false;
            decodingThread.Start();



        }

        private void Application_quitting()
        {
            AbortThreadsAndClean();
        }

        private void AbortThreadsAndClean()
        {
            // Cleared before the stop flag goes up. Workers that start after this point find no
            // URL and return at once.
            videoUrlToDecode = null;

            AbortThreadNicely();

            // Threads that did not leave within the wait are interrupted: the interrupt ends a
            // worker's loop at its next sleep. Every worker adds itself to its own provider's list,
            // so only this provider's threads are interrupted here, not another player's.
            foreach (Thread th in allTimeThreads)
            {
                if (th.IsAlive)
                {
                    th.Interrupt();
                }
            }
            allTimeThreads.Clear();

            loadingThread = null;
            decodingThread = null;

            // The decoder and converter are disposed on the calling thread once the workers have
            // been asked to stop and any still alive have been interrupted.
            if (vsd != null) vsd.Dispose();
            if (vfc != null) vfc.Dispose();
            vsd = null; vfc = null;

            FrameTex = ChromaTex = LumaTex = null;
            matDecode = null;
            FrameSize = Vector2Int.zero;
            FrameIndex = -1;
            trendMonitor?.Reset();
            ffmpegThreadsMonitor?.Reset();
            packetCache?.Dispose();

        }

        /// <summary>
        /// Raises the stop flag and polls every 100 ms, up to 10 times (about one second), until
        /// each running worker reports that it left its loop. A worker whose field is already null
        /// counts as stopped. It returns whether both stopped and logs a warning if not. All three
        /// flags are lowered again at the end, so the next pair of workers is not told to stop.
        /// </summary>
        private bool AbortThreadNicely()
        {
            if (loadingThread == null && decodingThread == null) return true;
            loadingThreadAbortedNicely = false;
            decodingThreadAbortedNicely = false;
            abortThreadsNicely = true;
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(100);
                if ((loadingThread == null || loadingThreadAbortedNicely) && (decodingThread == null || decodingThreadAbortedNicely))
                {
                    break;
                }
            }
            bool result = (loadingThread == null || loadingThreadAbortedNicely) && (decodingThread == null || decodingThreadAbortedNicely);
            if (!result)
            {
                log.Warn("Aborting of video threads wasn't success !");
            }
            loadingThreadAbortedNicely = false;
            decodingThreadAbortedNicely = false;
            abortThreadsNicely = false;
            return result;
        }

        /// <summary>
        /// The loading worker calls Load over and over to fill its packet cache once the decoding
        /// worker has created vsd, pinging the thread monitor on each round. It keeps its own
        /// thread and cache, so after OpenVideo replaces the fields its loop condition fails and it
        /// ends without touching the new pair's cache.
        /// </summary>
        private void LoadingThreadRun()
        {
            var localThread = loadingThread;
            var localPacketCache = packetCache;
            allTimeThreads.Add(localThread);
            // Each worker clears the frame list and resets the trend when it starts, so a new
            // video begins with an empty buffer.
            bufferedFrames.Clear();
            trendMonitor.Reset();
            ffmpegThreadsMonitor.PingFromLoadingThread();

            // With no URL, because the provider was already cleaned up, the worker returns without
            // entering the loop.
            if (string.IsNullOrEmpty(videoUrlToDecode)) return;

            try
            {
                while (!abortThreadsNicely && localThread == loadingThread)
                {
                    if (vsd != null)
                    {
                        Load(localThread, localPacketCache);
                    }
                    else
                    {
                        // Waits for the decoding worker, which is the only one that creates the
                        // decoder.
                        Thread.Sleep(10);
                    }
                    ffmpegThreadsMonitor.PingFromLoadingThread();
                }
            }
            catch (System.Exception e)
            {
                // Any exception, including the interrupt from AbortThreadsAndClean, ends the loop
                // and is only logged.
                log.Warn("Loading thread terminated reason: " + e.Message);
            }
            // Only the current worker clears the field; a replaced worker must not null out the
            // thread that replaced it.
            if (localThread == loadingThread)
            {
                loadingThread = null;
            }
            // Tells AbortThreadNicely that this worker has left; it is set on every exit that
            // passes the loop.
            loadingThreadAbortedNicely = true;
        }



        /// <summary>
        /// The decoding worker creates or replaces the decoder through DecoderInitializationCheck
        /// on each round, then decodes one packet per Decode call from its cache.
        /// </summary>
        private void DecodingThreadRun()
        {
            var localThread = decodingThread;
            var localPacketCache = packetCache;
            allTimeThreads.Add(localThread);
            bufferedFrames.Clear();
            trendMonitor.Reset();
            ffmpegThreadsMonitor.PingFromDecodingThread();

            if (string.IsNullOrEmpty(videoUrlToDecode)) return;
            try
            {
                while (!abortThreadsNicely && localThread == decodingThread)
                {
                    // Runs on every round, so a decoder disposed by a mode step-down is reopened
                    // with the lower mode on the next round.
                    DecoderInitializationCheck(localThread);

                    if (vsd != null)
                    {
                        Decode(localThread, localPacketCache);
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }

                    ffmpegThreadsMonitor.PingFromDecodingThread();
                }
            }
            catch (ThreadInterruptedException)
            {
                // Interrupted by AbortThreadsAndClean: the loop ends as on the stop flag.
            }

            if (localThread == decodingThread)
            {
                decodingThread = null;
            }
            decodingThreadAbortedNicely = true;
        }


        /// <summary>
        /// try to initialise decoder and (maybe switch to safer HW Acceleration if fail)
        /// </summary>
        private void DecoderInitializationCheck(Thread localThread)
        {
            // Returns when a stop is pending or when this thread has been replaced.
            if (abortThreadsNicely || (localThread != loadingThread && localThread != decodingThread)) return;
            if (vsd == null)
            {
                // vsd and vfc are passed as out parameters, so the fields themselves are nulled at
                // the start of InitializeDecoder and are filled only on success.
                InitializeDecoder(out vsd, out vfc, localThread);
            }
            // Checked again because InitializeDecoder can return after a stop or a replacement.
            if (abortThreadsNicely || (localThread != loadingThread && localThread != decodingThread)) return;

            HwAccelerationCheck(ref vsd, ref vfc);
        }

        /// <summary>
        /// Public, and the provider is passed into the decoder's constructor along with the thread.
        /// It is true while a stop is pending or when the thread is neither current worker.
        /// </summary>
        public bool ShouldAbortInitialisation(Thread localThread)
        {
            return abortThreadsNicely || (localThread != loadingThread && localThread != decodingThread);
        }

        /// <summary>
        /// Opens the decoder for the current URL in the targetHwAcceleration mode. On success the
        /// fields hold the decoder and, in None mode, a converter from the source pixel format to
        /// RGB24 at the same size. After a mode mismatch or any failure, both stay null.
        /// </summary>
        private void InitializeDecoder(out VideoStreamDecoder threadVsd, out VideoFrameConverter threadVfc, Thread localThread)
        {
            threadVsd = null;
            threadVfc = null;

            log.Info(string.Format("initializing ffmpeg decoder target HW accleration:{0}...", targetHwAcceleration));

            // AbortThreadsAndClean clears the URL before it raises the stop flag, so the URL can be
            // gone after the caller's stop check; it is read once here and a cleared one opens nothing.
            string url = videoUrlToDecode;
            if (string.IsNullOrEmpty(url)) return;

            // Try to load with HW acceleration
            try
            {
                VideoStreamDecoder withHwAccel = new VideoStreamDecoder(url, targetHwAcceleration, this, localThread);
                log.Info(string.Format("loaded ffmpeg decoder with hw acceleration:{0} video size w:{1} h:{2}", withHwAccel.GPUProcessing, withHwAccel.FrameSize.x, withHwAccel.FrameSize.y));
                // When an abort started during the open, or OpenVideo replaced this thread, the new
                // decoder is not stored and the method returns.
                if (ShouldAbortInitialisation(localThread)) return;
                // A decoder without the asked graphics-card mode steps down before it is shared,
                // so the loading thread never reads from one that is being disposed.
                if (withHwAccel.GPUProcessing != withHwAccel.TargetGPUProcessing)
                {
                    // This disposes the decoder and lowers the target, and returning with
                    // threadVsd null makes the next loop round retry. Example: D3D11 is asked for
                    // and the decoder reports DX2, so the target becomes DX2 and the next open
                    // asks for DX2.
                    HwAccelerationCheck(ref withHwAccel, ref threadVfc);
                    return;
                }
                threadVsd = withHwAccel;
            }
            catch (ThreadAbortException)
            {
                // Thread aborts are rethrown so they are not reported as open failures.
                throw;
            }
            catch (Exception ex)
            {
                log.Warn(ex, string.Format("Cannot load HW decoderwith acceleration: {0}", targetHwAcceleration));
                // The decoder throws when the input cannot be opened (an unsupported graphics-card
                // mode shows in GPUProcessing instead), so no lower mode helps: the decoding thread
                // ends, and NeedReset has the player open the video again at its reset interval.
                if (localThread == decodingThread) decodingThread = null;
                return;
            }

            vsd = threadVsd;
            Vector2Int frameSize = vsd.FrameSize;
            AVPixelFormat pixelFormat = vsd.PixelFormat;
            Vector2Int textureSize = frameSize;
            AVPixelFormat textureFormat = AVPixelFormat.AV_PIX_FMT_RGB24;

            // Graphics-card modes need no converter, because Render reads the decoder's native
            // surfaces instead.
            if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.None)
            {
                threadVfc = new VideoFrameConverter(frameSize, pixelFormat, textureSize, textureFormat);
            }
            vfc = threadVfc;

            /// sprawdzenie w jakim formacie zwracana jest klatka
            log.Info("codec name: " + vsd.CodecName);
            vsd.GetContextInfo().ToList().ForEach(x => { log.Info(string.Format("{0} = {1}", x.Key, x.Value)); });
        }

        /// <summary>
        /// Releases a decoder whose actual mode differs from the one asked for, together with its
        /// converter, textures and material, and lowers the target one step: D3D11 to DX2, then DX2
        /// to None. If the target is already None and there is a mismatch, the decoder is still
        /// released and the target stays None. Because the parameters are ref, passing the fields
        /// clears them.
        /// </summary>
        private void HwAccelerationCheck(ref VideoStreamDecoder threadVsd, ref VideoFrameConverter threadVfc)
        {
            if (threadVsd == null) { return; }

            if (threadVsd.TargetGPUProcessing != threadVsd.GPUProcessing)
            {
                log.Info(string.Format("Not supported HW acceleration on decoder {0}", threadVsd.TargetGPUProcessing));
                /// release decoder
                if (threadVsd != null) threadVsd.Dispose();
                if (threadVfc != null) threadVfc.Dispose();

                threadVsd = null;
                threadVfc = null;
                FrameTex = ChromaTex = LumaTex = null;
                matDecode = null;

                /// try to decrease HwAcceleration
                if (targetHwAcceleration == VideoStreamDecoder.GPUProcessingType.D3D11)
                {
                    targetHwAcceleration = VideoStreamDecoder.GPUProcessingType.DX2;
                }
                else if (targetHwAcceleration == VideoStreamDecoder.GPUProcessingType.DX2)
                {
                    targetHwAcceleration = VideoStreamDecoder.GPUProcessingType.None;
                }

            }
        }


        /// <summary>
        /// Returns its argument as it is; nothing is drawn on this path.
        /// </summary>
        public Texture RenderByReference(Texture newReferenceTexture)
        {
            return newReferenceTexture;
        }


        /// <summary>
        /// Loading packets/frames
        /// </summary>
        public void Load(Thread localThread, PacketCache threadPacketCache)
        {
            if (vsd == null) return;
            if (log.IsDebugEnabled) log.Debug(string.Format("Loading loop frameIndex:{0} targetFrame:{1} Textured count:{2}", FrameIndex, TargetFrame, bufferedFrames.Count));
            // TargetFrame is read once, so both window tests use the same value.
            float localTargetTrame = TargetFrame;
            // Seeks when the target is more than 150 frames ahead or more than 5 behind, and never
            // while the seek signal is set. With FrameIndex 100, a target above 250 or below 95
            // seeks, and any target from 95 to 250 plays on.
            if (!sharedSeekingSignal && localTargetTrame > FrameIndex + 150)
            {
                Seek();
            }
            else if (!sharedSeekingSignal && localTargetTrame < FrameIndex - 5)
            {
                Seek();
            }

            bool isLoadingSeeking = false;
            // On the first call after a seek starts, the packets already loaded belong to the old
            // position, so they are released and the trend starts over.
            if (!sharedSeekingSignal && vsd.Seeking)
            {
                threadPacketCache.ReleaseAllLoadedPackets();
                trendMonitor.Reset();
                isLoadingSeeking = true;
            }

            // load packets
            if (threadPacketCache.LoadedCount < 1000)
            {
                PacketCache.AVPacketWrapper packetWrapper = threadPacketCache.AllocPacketWrapper();
                if (vsd.TryLoadNextPacket(packetWrapper))
                {
                    threadPacketCache.PushLastLoadedPacketWrapper(packetWrapper);
                    trendMonitor.IncrementCurrentBufferElementsCount(1);
                }
                else
                {
                    // When no packet was available, the wrapper goes back to the cache and the
                    // call returns early. That also skips raising the seek signal below, so the
                    // next call repeats the release while the decoder still reports seeking.
                    threadPacketCache.ReleasePacketWrapper(packetWrapper);
                    Thread.Sleep(1);
                    return;
                }
            }

            // Raised after the first packet queued after a seek. While it is set, Load neither
            // seeks again nor releases packets, and Decode skips its waits.
            if (!sharedSeekingSignal & isLoadingSeeking) sharedSeekingSignal = true;
        }





        /// <summary>
        /// Decoding and filing the frames waiting for render
        /// </summary>
        public void Decode(Thread localThread, PacketCache threadPacketCache)
        {
            if (vsd == null) return;
            if (log.IsDebugEnabled) log.Debug(string.Format("Decoding loop frameIndex:{0} targetFrame:{1} Textured count:{2}", FrameIndex, TargetFrame, bufferedFrames.Count));

            if (threadPacketCache.LoadedCount == 0)
            {
                Thread.Sleep(1);
                return;
            }


            // Outside a seek, a graphics-card decoder waits while its frame is ahead of
            // TargetFrame, and None mode waits while the converter cannot buffer more. During a
            // seek both waits are skipped so the decoder can reach the new position.
            if (!sharedSeekingSignal)
            {
                /// for HW rendering wait unitil rendered, or seeking occured
                if (vsd.GPUProcessing != VideoStreamDecoder.GPUProcessingType.None)
                {
                    if (TargetFrame < FrameIndex)
                    {
                        Thread.Sleep(1);
                        return;
                    }

                }
                else
                {
                    if (!vfc.CanBuffer)
                    {
                        Thread.Sleep(1);
                        return;
                    }
                }

            }

            PacketCache.AVPacketWrapper packetWrapper;
            packetWrapper = threadPacketCache.PopFirstLoadedPacketWrapper();
            if (packetWrapper == null)
            {
                Thread.Sleep(1);
                return;
            }
            // Balances the increment Load made when it queued this packet.
            trendMonitor.DecrementCurrentBufferElementsCount(1);
            try
            {
                DecodeLoadedPacket(localThread, packetWrapper);
            }
            finally
            {
                threadPacketCache.ReleasePacketWrapper(packetWrapper);
            }

            // Cleared only after a packet was decoded and the decoder reports that the seek is
            // finished.
            if (sharedSeekingSignal && !vsd.Seeking) sharedSeekingSignal = false;
        }
        /// <summary>
        /// Decodes one packet and publishes the result. In None mode the frame is converted and
        /// added to bufferedFrames; in graphics-card modes only FrameIndex moves, because the
        /// picture stays in the decoder's surface.
        /// </summary>
        private void DecodeLoadedPacket(Thread localThread, PacketCache.AVPacketWrapper packetWrapper)
        {
            try
            {
                if (vsd.TryDecodeLoadedPacket(packetWrapper, out AVFrame frame))
                {
                    // A replaced worker drops its frame.
                    if (localThread != decodingThread) return;
                    if (vsd != null)
                    {
                        // When the decoder has fallen back to None by itself, the provider follows
                        // it: the target becomes None and an RGB24 converter is made. Any other
                        // mismatch drops the frame and leaves the step-down to HwAccelerationCheck
                        // on the next loop round.
                        if (vsd.GPUProcessing != vsd.TargetGPUProcessing)
                        {
                            /// there is no texture on RAM buffer, switch to RAM buffer
                            if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.None)
                            {
                                vsd.TargetGPUProcessing = VideoStreamDecoder.GPUProcessingType.None;
                                targetHwAcceleration = targetHwAcceleration = VideoStreamDecoder.GPUProcessingType.None;

                                var frameSize = vsd.FrameSize;
                                var pixelFormat = vsd.PixelFormat;
                                var textureSize = frameSize;
                                var textureFormat = AVPixelFormat.AV_PIX_FMT_RGB24;
                                vfc = new VideoFrameConverter(frameSize, pixelFormat, textureSize, textureFormat);
                            }
                            else
                            {
                                return;
                            }
                        }

                        FrameSize = vsd.FrameSize;
                        if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.None)
                        {
                            // A pixel format change in the middle of the stream replaces the
                            // converter, which was built for the old source format.
                            if (vfc.SourcePixelFormat != vsd.PixelFormat)
                            {
                                log.Warn($"new converted creating, Different format recieved from decoder {vsd.PixelFormat} expected was{vfc.SourcePixelFormat}");
                                var frameSize = vsd.FrameSize;
                                var pixelFormat = vsd.PixelFormat;
                                var textureSize = frameSize;
                                var textureFormat = AVPixelFormat.AV_PIX_FMT_RGB24;
                                vfc.Dispose();
                                vfc = new VideoFrameConverter(frameSize, pixelFormat, textureSize, textureFormat);
                            }
                            VideoFrameConverter.BufferFrame newBufferFrame = vfc.Convert(frame, vsd.FrameIndex);
                            lock (vfc.RenderThLock)
                            {
                                // The first frame put into an empty list sets FrameIndex, so
                                // Render has a matching frame to find; after that, Render advances
                                // FrameIndex.
                                if (bufferedFrames.Count == 0)
                                {
                                    FrameIndex = newBufferFrame.FrameIndex;
                                }
                                bufferedFrames.Add(newBufferFrame);
                                if (localThread == decodingThread) FirstFrameRecieved = true;
                            }
                        }
                        else
                        {
                            FrameIndex = vsd.FrameIndex;
                            if (localThread == decodingThread) FirstFrameRecieved = true;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Errors during a nice abort are expected and ignored; any other error ends this
                // decoding thread, so NeedReset asks the player to reopen the video, and that reopen
                // (or OnDestroy) frees all resources from the main thread.
                if (!abortThreadsNicely)
                {
                    // Clearing the field ends this worker's loop and makes NeedReset true.
                    log.Warn("Error during ffmpeg frames decoding " + ex.Message);
                    if (localThread == decodingThread) decodingThread = null;
                }
            }

        }


        /// <summary>
        /// Set by the loading worker and cleared by the decoding worker; see Load and Decode.
        /// </summary>
        private bool sharedSeekingSignal = false;

        /// <summary>
        /// In None mode it drops every buffered frame under the render lock, because they belong to
        /// the old position. It then asks the decoder to seek to TargetFrame truncated to a whole
        /// frame, so 12.7 becomes 12.
        /// </summary>
        private void Seek()
        {
            /// clear Buffer
            if (vsd == null) return;
            if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.None)
            {
                lock (vfc.RenderThLock)
                {
                    foreach (var iFrame in bufferedFrames)
                    {
                        vfc.DropFrame(iFrame);
                    }
                    bufferedFrames.Clear();
                }
            }

            if (log.IsDebugEnabled) log.Debug(string.Format("seek frameIndex:{0} targetFrame:{1} Textured count:{2}", FrameIndex, TargetFrame, bufferedFrames.Count));
            vsd.Seek((int)TargetFrame);
        }





        /// <summary>
        /// Treats http and https addresses as streams, including ones written with backslashes. A
        /// string that is not an absolute URI returns false, as does an existing file or a rooted
        /// path. Any other absolute URI, such as one with another scheme, counts as a stream.
        /// Example: a Windows path starting with a drive letter parses as a file URI, then fails
        /// the rooted test and returns false.
        /// </summary>
        private bool IsStream(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // Lowercased so the prefix and scheme tests ignore case.
            name = name.ToLower();

            if (name.StartsWith("http:\\\\") || name.StartsWith("https:\\\\"))
            {
                return true;
            }

            if (!Uri.TryCreate(name, UriKind.Absolute, out var uri))
            {
                return false;
            }

            if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                return true;
            }

            if (File.Exists(name))
            {
                return false;
            }

            if (Path.IsPathRooted(name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Open stream in lower quality, return false if fail
        /// </summary>
        /// <returns></returns>
        public bool OpenLowerQuality()
        {
            if (!IsStream(videoUrlToDecode))
            {
                return false;
            }

            int sreamType = -1; // 0=540 1=720 2=1080
            if (videoUrlToDecode.Contains("540"))
            {
                sreamType = 0;
            }
            else if (videoUrlToDecode.Contains("720"))
            {
                sreamType = 1;
            }
            else if (videoUrlToDecode.Contains("1080"))
            {
                sreamType = 2;
            }
            if (sreamType < 1)
            {
                return false;
            }

            if (sreamType == 1)
            {
                videoUrlToDecode = videoUrlToDecode.Replace("720", "540");
            }
            else
            {
                videoUrlToDecode = videoUrlToDecode.Replace("1080", "720");
            }

            OpenVideo(videoUrlToDecode);
            return true;
        }

        /// <summary>
        /// Does nothing until a decoder exists. It updates the trend and the thread monitor. A
        /// frozen decoding worker makes it reopen the same URL and return false; otherwise a
        /// shrinking packet buffer sets shouldLowerQuality.
        /// </summary>
        public void UpdateBufferTrend(out bool shouldLowerQuality)
        {
            shouldLowerQuality = false;
            if (vsd != null)
            {
                trendMonitor.UpdateTrend();
                ffmpegThreadsMonitor.CheckThreads();
                if (ffmpegThreadsMonitor.IsDecodingFreezed())
                {
                    // The URL is read before OpenVideo's cleanup clears the field, so the same
                    // video is reopened.
                    OpenVideo(videoUrlToDecode);
                    return;
                }
                if (trendMonitor.GetCurrentTrend() == BufferTrendMonitor.BufferTrend.BufferShrinking)
                {
                    shouldLowerQuality = true;
                }
            }
        }


        /// <summary>
        /// Render creates these lazily, and cleanup or a mode step-down drops them, so they are
        /// rebuilt for the next decoder.
        /// </summary>
        Material matDecode = null;
        Texture2D FrameTex = null;
        Texture2D ChromaTex = null;
        Texture2D LumaTex = null;

        /// <summary>
        /// Graphics-card modes cast the output to RenderTexture and None mode casts it to
        /// Texture2D, which matches what CreateOutputTexture returns for the current mode.
        /// </summary>
        public void Render(Texture outputTexture)
        {
            if (vsd == null) return;
            if (vsd.GPUProcessing != VideoStreamDecoder.GPUProcessingType.None)
            {
                // The decoder object is locked while its native surface pointers are read.
                lock (vsd)
                {
                    if (vsd.GPUProcessing == VideoStreamDecoder.GPUProcessingType.D3D11)
                    {
                        if (ChromaTex == null)
                        {
                            // The luma and chroma surfaces are wrapped at the full FrameSize, once
                            // per decoder, and reused on later calls.
                            ChromaTex = Texture2D.CreateExternalTexture(FrameSize.x, FrameSize.y, TextureFormat.RG16, false, false, vsd.chromaSrcPtr);
                            LumaTex = Texture2D.CreateExternalTexture(FrameSize.x, FrameSize.y, TextureFormat.R16, false, false, vsd.lumaSrcPtr);
                        }
                        if (matDecode == null)
                        {
                            matDecode = new Material(Shader.Find("Hidden/Sydenor/WinVideoPlayer/YUVtoRGB"));
                            matDecode.SetTexture(ShaderID.chromaTexture, ChromaTex);
                            matDecode.SetTexture(ShaderID.lumaTexture, LumaTex);
                        }
                        if (outputTexture != null)
                        {
                            // The source is null because the material's shader draws from its two
                            // plane textures into the output.
                            Graphics.Blit(null, (RenderTexture)outputTexture, matDecode);
                        }
                    }
                    else
                    {
                        if (FrameTex == null)
                        {
                            // In DX2 mode a single NV12 surface is wrapped and blitted directly.
                            FrameTex = Texture2D.CreateExternalTexture(FrameSize.x, FrameSize.y, TextureFormat.NV12, false, false, vsd.frameSrcPtr);
                        }

                        if (outputTexture != null)
                        {
                            Graphics.Blit(FrameTex, (RenderTexture)outputTexture);
                        }
                    }

                }
            }
            else
            {

                if (vfc == null) return;
                lock (vfc.RenderThLock)
                {
                    if (vfc.Disposed) return;
                    // Only the frame whose index equals FrameIndex is shown. If there is none,
                    // nothing is drawn on this call and FrameIndex stays as it is.
                    VideoFrameConverter.BufferFrame renderBufferFrame = bufferedFrames.FirstOrDefault(x => x.FrameIndex == FrameIndex);
                    if (renderBufferFrame != null)
                    {
                        bufferedFrames.Remove(renderBufferFrame);
                    }

                    if (renderBufferFrame != null)
                    {

                        vfc.ConvertTexture((Texture2D)outputTexture, renderBufferFrame);

                        if (log.IsDebugEnabled) log.Debug(string.Format("Rendered frameIndex:{0} (targetFrame:{1} Textured count:{2})", FrameIndex, TargetFrame, bufferedFrames.Count));

                        // Frames behind the playback position are dropped, and FrameIndex moves to
                        // the oldest frame left. Example: frames 10 to 13 are buffered, FrameIndex
                        // is 10 and TargetFrame is 12.4, so frame 10 is drawn, 11 is dropped and
                        // FrameIndex becomes 12.
                        for (int i = 0; i < bufferedFrames.Count; i++)
                        {
                            if (bufferedFrames[i].FrameIndex < (int)TargetFrame)
                            {
                                /// drop
                                vfc.DropFrame(bufferedFrames[i]);
                                bufferedFrames.RemoveAt(i);
                                i--;
                            }
                        }

                        if (bufferedFrames.Count > 0)
                        {
                            FrameIndex = bufferedFrames.Min(x => x.FrameIndex);
                        }
                    }
                }

            }
        }






        private void StopPlayback()
        {
            AbortThreadsAndClean();
        }

        /// <summary>
        /// Unsubscribes first, so the quitting event no longer refers to a destroyed component,
        /// then stops the workers and frees the resources.
        /// </summary>
        private void OnDestroy()
        {
            Application.quitting -= Application_quitting;
            StopPlayback();
        }



        /// <summary>
        /// Returns null until a decoder exists. The size comes from FrameSize, which stays zero
        /// until DecodeLoadedPacket handles the first decoded frame.
        /// </summary>
        public Texture CreateOutputTexture()
        {
            if (vsd == null) return null;
            if (vsd.GPUProcessing != VideoStreamDecoder.GPUProcessingType.None)
            {
                return new RenderTexture(FrameSize.x, FrameSize.y, 1);
            }
            else
            {
                return new Texture2D(FrameSize.x, FrameSize.y, TextureFormat.RGB24, false, false);
            }
        }
    }
}
