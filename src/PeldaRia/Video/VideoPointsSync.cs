using PeldaRia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldaRia.Video
{
    public class VideoPoint
    {
        public float Distance { get; set; }
        public float Time { get; set; }
    }

    public class VideoPointsSync : IVideoSync
    {
        private const float DefaultFps = 29.97f;

        protected float[] videoDistances;
        protected float[] videoTimes;
        protected float fps;

        public int Count
        {
            get
            {
                return videoDistances.Length;
            }
        }

        public float LastVideoFrame
        {
            get
            {
                return videoTimes[videoTimes.Length - 1] * fps;
            }
        }

        /// <summary>
        /// Points are sorted by distance. Both arrays must rise for the binary searches, and times
        /// are assumed to rise with distance. At least one point is required.
        /// </summary>
        public VideoPointsSync(IEnumerable<VideoPoint> videoPoints, float fps = DefaultFps)
        {
            var points = videoPoints.ToList();
            points.Sort((x, y) => x.Distance.CompareTo(y.Distance));

            // in case of loops, some video files could contain some
            // keyframes that point to the same rider distance.
            // when it's the case, reduce them to one keyframe
            var last = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                var current = points[i];
                if (current.Distance == last.Distance)
                {
                    // Points with the same distance keep the first one after the sort. i is
                    // stepped back to check the next point at the same slot.
                    points.RemoveAt(i--);
                }
                else
                {
                    last = current;
                }
            }

            this.videoDistances = points.Select(x => x.Distance).ToArray();
            this.videoTimes = points.Select(x => x.Time).ToArray();
            this.fps = fps;
        }

        /// <summary>
        /// Returns the speed of the video frame at some distance
        /// </summary>
        /// <param name="distance">The distance in meters since start to get the speed for</param>
        /// <returns>The video speed in meters per second</returns>
        public float GetVideoSpeedAtDistance(float distance)
        {
            int idx = IndexOfVideoPointForDistance(distance);
            // Zero before the first point or beyond the last, where there is no segment to take a
            // slope from.
            if (idx == 0)
                return 0;

            if (idx == Count)
                return 0;

            return (videoDistances[idx] - videoDistances[idx - 1]) / (videoTimes[idx] - videoTimes[idx - 1]);
        }

        // Gets the index of the video point nearest to the specified distance.
        // If the video point does not exists - gets the index of the video point its distance exceeds 
        // the specified distance. 
        public int IndexOfVideoPointForDistance(float distance)
        {
            int idx = Array.BinarySearch(videoDistances, distance);
            if (idx < 0)
            {
                // A missed search returns the complement of the next larger index, so this gives
                // the first point above the value. It runs from 0 to Count.
                return ~idx;
            }

            return idx;
        }

        // Gets the index of the video point nearest to the specified time.
        // If the video point does not exists - gets the index of the video point its time exceeds 
        // the specified time.
        public int IndexOfVideoPointForTime(float time)
        {
            int idx = Array.BinarySearch(videoTimes, time);
            if (idx < 0)
            {
                return ~idx;
            }

            return idx;
        }

        // Gets the corresponding video frame number (not rounded) for the specified distance
        // based on the video points info.
        public float GetVideoFrameAtDistance(float distance)
        {
            int idx = IndexOfVideoPointForDistance(distance);
            // Distances outside the table clamp to the first or last frame.
            if (idx == 0)
            {
                return videoTimes[0] * fps;
            }

            if (idx == Count)
            {
                return videoTimes[Count - 1] * fps;
            }

            // Interpolate the video frame number between video frames times
            float t = Mathf.InverseLerp(videoDistances[idx - 1], videoDistances[idx], distance);

            // Linear inside a segment. Points at (100 m, 10 s) and (200 m, 20 s) at 30 fps map 150
            // m to frame 450.
            return Mathf.Lerp(videoTimes[idx - 1], videoTimes[idx], t) * fps;
        }

        public float GetDistanceForVideoFrame(float frame)
        {
            float time = frame / fps;
            int idx = IndexOfVideoPointForTime(time);
            if (idx == 0)
            {
                return videoDistances[0];
            }

            if (idx == Count)
            {
                return videoDistances[Count - 1];
            }

            float t = Mathf.InverseLerp(videoTimes[idx - 1], videoTimes[idx], time);

            return Mathf.Lerp(videoDistances[idx - 1], videoDistances[idx], t);
        }

        public float AverageVideoSpeed(float startFrame, float endFrame)
        {
            // Equal frames fall back to the speed of the segment holding that frame. This avoids
            // dividing by zero.
            if (startFrame == endFrame)
                return GetVideoSpeedAtDistance(GetDistanceForVideoFrame(startFrame));

            // Metres per frame times fps gives metres per second. 300 m over 900 frames at 30 fps
            // comes to 10 m/s.
            return (float)(
                (GetDistanceForVideoFrame(endFrame) - GetDistanceForVideoFrame(startFrame))
                * (double)(fps / (endFrame - startFrame)));
        }
    }
}
