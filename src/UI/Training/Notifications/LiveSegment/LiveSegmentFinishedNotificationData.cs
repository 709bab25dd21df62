/*
 * Carries one finished live segment result to LiveSegmentFinishedNotificationView, which checks
 * Limited first, then OvercomeBest, then OvercomePr, and uses Gender to pick KOM or QOM.
 */
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Training.Notifications.LiveSegment {
    public class LiveSegmentFinishedNotificationData : INotificationData {
        /// <summary>
        /// A value under 1 makes the controller show the notification for five seconds instead.
        /// </summary>
        public float       ShowTime    { get; set; }
        public string      Name        { get; set; }
        public string      Time        { get; set; }
        public string      TimePr      { get; set; }
        public string      TimeBest    { get; set; }
        public bool        OvercomePr  { get; set; }
        public bool        OvercomeBest  { get; set; }
        public UserGender  Gender      { get; set; }
        public bool        Limited     { get; set; }
   }
}
