using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PeldaRia.Configurations;
using PeldaRia.Video;
using PeldaRia.Video.SydenorVideoPlayer;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Settings;
using Sydenor.UI.Video;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class VideoTests
    {
        private class Flags : IFeatureManager
        {
            public IEnumerable<FeatureFlag> GetFlags() => new[] { FeatureFlag.SydenorVideoPlayerV2 };

            public bool HasFlag(FeatureFlag flag) => flag == FeatureFlag.SydenorVideoPlayerV2;

            public void SetUserId(int userId)
            {
            }
        }

        /// <summary>
        /// A route video as the training screen opens it: the factory's own player decodes the
        /// file with FFmpeg (no graphics card here, so it steps down to software decoding) and
        /// hands the frame to the player's mesh.
        /// </summary>
        [Fact]
        public void TheOwnPlayerDecodesARouteVideoIntoItsFrame()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-video-test-" + Guid.NewGuid().ToString("N")));

            var gameObject = new GameObject("Video");
            var player = new VideoPlayerFactory(BuildConfig.GetInstance(), new Flags()).CreatePlayer(VideoPlayerPreference.None, gameObject, 1080);
            EngineHost.Frame();
            player.OpenVideo(Path.Combine(TestEngine.RepositoryRoot, "tests", "Data", "route.mp4"), 30);

            Texture frame = null;
            TestEngine.RunUntil(() =>
            {
                player.UpdateCurrentFrame();
                frame = gameObject.GetComponentInChildren<MeshRenderer>().material.GetTexture("_CurrentFrame");
                return frame != null;
            });
            UnityEngine.Object.Destroy(gameObject);
            EngineHost.Frame();

            Assert.NotNull(frame);
            Assert.Equal(64, frame.width);
            var left = ((Texture2D)frame).GetPixel(8, 24);
            var right = ((Texture2D)frame).GetPixel(56, 24);
            Assert.True(left.r > 0.9f && left.b < 0.1f, left.ToString());
            Assert.True(right.b > 0.9f && right.r < 0.1f, right.ToString());
        }

        /// <summary>
        /// A route video in Windows' compatibility player, the settings' legacy choice: once
        /// prepared it runs at the clip's 30 frames a second, so a seek reaches Unity's player.
        /// </summary>
        [Fact]
        public void TheCompatibilityPlayerTakesTheRouteVideosFrameRateAndSeeks()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-video-test-" + Guid.NewGuid().ToString("N")));

            var gameObject = new GameObject("Video");
            var player = new VideoPlayerFactory(BuildConfig.GetInstance(), new Flags()).CreatePlayer(VideoPlayerPreference.Compatibility, gameObject, 1080);
            EngineHost.Frame();
            player.OpenVideo(Path.Combine(TestEngine.RepositoryRoot, "tests", "Data", "route.mp4"), 30);
            var prepared = TestEngine.RunUntil(() => player.Initialized);
            var frameRate = player.FrameRate;
            var seeked = player.Seek(15);
            UnityEngine.Object.Destroy(gameObject);
            EngineHost.Frame();

            Assert.True(prepared);
            Assert.IsType<UnityVideoPlayer>(player);
            Assert.Equal(30f, frameRate);
            Assert.True(seeked);
        }

        /// <summary>
        /// Quitting while the route video of a second ride plays: the second player answers the
        /// quit itself, so its decoding threads end and the program can exit.
        /// </summary>
        [Fact]
        public void QuittingDuringASecondRouteVideoEndsItsDecodingThreads()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-video-test-" + Guid.NewGuid().ToString("N")));
            var factory = new VideoPlayerFactory(BuildConfig.GetInstance(), new Flags());
            var video = Path.Combine(TestEngine.RepositoryRoot, "tests", "Data", "route.mp4");

            var first = new GameObject("Video");
            var player = factory.CreatePlayer(VideoPlayerPreference.None, first, 1080);
            EngineHost.Frame();
            player.OpenVideo(video, 30);
            UnityEngine.Object.Destroy(first);
            EngineHost.Frame();

            var second = new GameObject("Video");
            player = factory.CreatePlayer(VideoPlayerPreference.None, second, 1080);
            EngineHost.Frame();
            player.OpenVideo(video, 30);
            var frames = second.GetComponentInChildren<FFmpegFrameProvider>();
            Assert.True(TestEngine.RunUntil(() => frames.FirstFrameRecieved));

            Application.Quit();

            Assert.True(TestEngine.RunUntil(() => frames.NeedReset));
            UnityEngine.Object.Destroy(second);
            EngineHost.Frame();
        }

        /// <summary>
        /// Two route videos at once: destroying one player leaves the other player's decoding
        /// threads running.
        /// </summary>
        [Fact]
        public void DestroyingOnePlayerLeavesTheOtherPlayersDecodingThreads()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-video-test-" + Guid.NewGuid().ToString("N")));
            var factory = new VideoPlayerFactory(BuildConfig.GetInstance(), new Flags());
            var video = Path.Combine(TestEngine.RepositoryRoot, "tests", "Data", "route.mp4");

            var first = new GameObject("Video");
            var player = factory.CreatePlayer(VideoPlayerPreference.None, first, 1080);
            var second = new GameObject("Video");
            var other = factory.CreatePlayer(VideoPlayerPreference.None, second, 1080);
            EngineHost.Frame();
            player.OpenVideo(video, 30);
            other.OpenVideo(video, 30);
            var frames = second.GetComponentInChildren<FFmpegFrameProvider>();
            Assert.True(TestEngine.RunUntil(() => frames.FirstFrameRecieved));

            UnityEngine.Object.Destroy(first);
            EngineHost.Frame();
            Thread.Sleep(500);
            var stopped = frames.NeedReset;
            UnityEngine.Object.Destroy(second);
            EngineHost.Frame();

            Assert.False(stopped);
        }

        /// <summary>
        /// A route video whose file cannot be opened: after the failed open the provider asks for
        /// a reset, so the player opens it again at its reset interval instead of the decoding
        /// thread retrying every 10 ms.
        /// </summary>
        [Fact]
        public void AVideoThatCannotBeOpenedAsksThePlayerForAReset()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-video-test-" + Guid.NewGuid().ToString("N")));

            var gameObject = new GameObject("Video");
            var player = new VideoPlayerFactory(BuildConfig.GetInstance(), new Flags()).CreatePlayer(VideoPlayerPreference.None, gameObject, 1080);
            EngineHost.Frame();
            player.OpenVideo(Path.Combine(TestEngine.RepositoryRoot, "tests", "Data", "missing.mp4"), 30);
            var frames = gameObject.GetComponentInChildren<FFmpegFrameProvider>();
            var reset = TestEngine.RunUntil(() => frames.NeedReset);
            UnityEngine.Object.Destroy(gameObject);
            EngineHost.Frame();

            Assert.True(reset);
        }
    }
}
