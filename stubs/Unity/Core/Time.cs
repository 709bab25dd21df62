// Stand-in for the Unity engine: Time, advanced by the frame loop from the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>Game time: set at the start of each frame from the real time elapsed (a step is at most a third of a second).</summary>
    public static class Time
    {
        private const float MaximumDeltaTime = 1f / 3f;

        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float lastFrameRealtime;

        /// <summary>Game time in seconds at the start of this frame.</summary>
        public static float time { get; private set; }

        /// <summary>Seconds from the last frame to this one.</summary>
        public static float deltaTime { get; private set; }

        /// <summary>Real seconds since the engine started (read live).</summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        /// <summary>Frames begun so far.</summary>
        public static int frameCount { get; private set; }

        /// <summary>The step of FixedUpdate.</summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>Advances the clocks for a new frame.</summary>
        internal static void BeginFrame()
        {
            var now = realtimeSinceStartup;
            var step = now - lastFrameRealtime;
            lastFrameRealtime = now;
            if (step > MaximumDeltaTime)
            {
                step = MaximumDeltaTime;
            }
            frameCount++;
            deltaTime = step;
            time += step;
        }
    }
}
