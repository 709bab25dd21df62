/*
 * Route-following settings for a rider replaying a live segment effort. They hold the segment and
 * effort, distances that place the rider relative to the real rider and its spawn point, and the
 * data used to draw it.
 */
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class StravaRiderSettings : ArtificialRiderSettings
    {
        public TrainingLiveSegment Segment { get; set; }
        public LiveSegmentEffort Effort { get; set; }
        public double RealRiderDistanceGap { get; set; }
        public double SpawnDistance { get; set; }
        public UserGender Gender { get; set; }
        public int JerseyId { get; set; }
        public string AvatarUrl { get; set; }
        public Color SkinColor { get; set; }
        public Color UserColor { get; set; }
    }
}
