using System;
using System.Collections.Generic;
using System.IO;
using PeldaRia.Configurations;
using PeldaRia.Video;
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
    }
}
