/*
 * Settable values for a basic notification; BasicNotificationContentView.Set reads Title, Text,
 * Url and TitleColor, where null colour or empty URL means the default.
 */
using UnityEngine;

namespace Sydenor.UI.Training.Notifications.Basic
{
    // notification data class for basic type display 
    public class BasicNotificationData : INotificationData
    {
        #region Properties

        public float ShowTime { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public Color? TitleColor { get; set; }

        #endregion
    }
}
