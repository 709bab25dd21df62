/*
 * Base for notification content views: TrainingNotificationView calls Set, then SetPreferredSizes,
 * then GetParentPreferredSize. With the defaults, MaxImageSize is 83 − 32 = 51 and MaxTextWidth is
 * 640 − 51 − 64 = 525.
 */
using System;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Notifications {
    public abstract class NotificationContentViewBase : UIView {
        protected static readonly Color DefaultTitleColor = Colors.Workouts.Jonquil;

        public const float DefaultMaxWidth = 640.0f;

        public virtual float MinHeight { get; protected set; } = 83.0f;
        public virtual float MaxWidth { get; set; } = DefaultMaxWidth;

        protected virtual float Inset => 16.0f;
        protected virtual float MaxImageSize => MinHeight - 2.0f * Inset;
        protected virtual float MaxTextWidth => MaxWidth - MaxImageSize - 4.0f * Inset;

        public abstract void Set(INotificationData data);
        public abstract void SetPreferredSizes();
        public abstract Vector2 GetParentPreferredSize();

        /// <summary>
        /// A width of 0 means the view's MaxTextWidth. The label first shrinks to fit its text.
        /// Empty text collapses it to height 0, and text wider than the limit is trimmed again to
        /// that width.
        /// </summary>
        protected void SetPreferredSize(UILabel label, float maxTextWidth = 0f) {
            if (Math.Abs(maxTextWidth) < float.Epsilon) {
                maxTextWidth = MaxTextWidth;
            }
            
            label.TrimSize();
            
            if (string.IsNullOrEmpty(label.Text)) {
                label.Height = 0;
                return;
            }
            
            if (label.Width > maxTextWidth) {
                label.TrimSize(maxTextWidth);
            }
        }
    }
}
