
/*
 * Holds a live segment's name, length and ascent for the introduction notification, shown eight
 * seconds by default.
 */
namespace Sydenor.UI.Training.Notifications.LiveSegment {
    public class LiveSegmentIntroductionNotificationData : INotificationData {
        public float  ShowTime { get; set; } = 8.0f;

        public string Name { get; set; }
        public string Length { get; set; }
        public string Ascent { get; set; }
    }
}
