/*
 * Hosts one notification at a time and animates it in and out. ShowNotification creates the
 * content view that matches the data's type and sizes this rect from the content's preferred size.
 * It then grows the content from a point, through a square of the full height, to the full
 * rectangle. HideNotification runs those phases in reverse and destroys the content at the end.
 * The attached TrainingNotificationViewController decides when each call happens, and the
 * HidingStarted and IsNotificationShown flags stop a show or hide from starting twice.
 */
using System;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Training.Notifications.Basic;
using Sydenor.UI.Training.Notifications.LiveSegment;

namespace Sydenor.UI.Training.Notifications {
    /// <summary>
    /// An immutable target position and size for one animation step.
    /// </summary>
    public class NotificationPhase {
        public readonly Vector2 Position;
        public readonly Vector2 Size;

        public NotificationPhase(Vector2 position, Vector2 size) {
            Position = position;
            Size = size;
        }
    }

    public class TrainingNotificationView : UIRect {
        public const float AnimationPhaseDuration = 0.5f;
        private const string DefaultImageUrl = "Images/Workouts/Icons/sydenor-placeholder";

        public NotificationContentViewBase ContentView { get; private set; }
        public bool HidingStarted { get; private set; }
        public bool IsNotificationShown => ContentView != null && ContentView.Active;

        public Action NotificationShowed { get; set; }
        
        public TrainingNotificationViewController Controller { get; set; }
        
        /// <summary>
        /// Phases are rebuilt from the current Size on each read. Phase0 is a zero-size point near
        /// the middle: for a 300 by 83 view it sits at (142.5, 34).
        /// </summary>
        private NotificationPhase Phase0 => new NotificationPhase((Size / 2) - Vector2.one * 7.5f, Vector2.zero);
        /// <summary>
        /// In the same example, this is an 83 by 83 square at x 108.5, centered horizontally.
        /// </summary>
        private NotificationPhase Phase1 => new NotificationPhase(
            new Vector2((Width - Height)/2, 0),
            Vector2.one * Height);
        private NotificationPhase Phase2 => new NotificationPhase(Vector2.zero, Size);

        protected override void Awake() {
            base.Awake();
            Controller = AddComponent<TrainingNotificationViewController>();
        }

        public void ShowNotification(INotificationData data) {
            CreateNotificationView(data);
            SetPreferredSize();
            ShowAnimation();
        }

        public void HideNotification() {
            HideAnimation();
        }

        private void CreateNotificationView(INotificationData data) {
            // Unknown data types leave ContentView null, so sizing and animation then do nothing.
            ContentView = data switch {
                BasicNotificationData _ => 
                    UIRect.Create<BasicNotificationContentView>(transform, "ContentView"),

                LiveSegmentFinishedNotificationData _ => 
                    UIRect.Create<LiveSegmentFinishedNotificationView>(transform, "ContentView"),

                LiveSegmentIntroductionNotificationData _ => 
                    UIRect.Create<LiveSegmentIntroductionNotificationView>(transform, "ContentView"),

                _ => null
            };

            if (ContentView == null) {
                log.Warn($"Creation of notification with unknown notification data!");
                return;
            }
            
            // Kept inactive until ShowAnimation, so IsNotificationShown stays false and the show
            // is not skipped.
            ContentView.Active = false;
            ContentView.Set(data);
        }

        private void DestroyNotificationView() {
            if (ContentView == null) return;
            
            Destroy(ContentView.gameObject);
            ContentView = null;
        }

        private void SetPreferredSize() {
            if (ContentView == null) return;
            
            // SetPreferredSizes must run first, since the content measures itself from its
            // laid-out labels.
            ContentView.SetPreferredSizes();
            var parentSize = ContentView.GetParentPreferredSize();
            Width = parentSize.x;
            Height = parentSize.y;
            
            LayoutChildren();
        }
        
        private void ShowAnimation() {
            if (ContentView == null || IsNotificationShown) return;
            // Draws the notification above its siblings.
            SetAsLastSibling();
            NotificationShowed?.Invoke();
            ContentView.Active = true;
            ContentView.Size = Phase0.Size;
            ContentView.Position = Phase0.Position;
            this.AnimationPhase(Phase1, AnimationPhaseDuration, 
                () => this.AnimationPhase(Phase2, AnimationPhaseDuration));
        }

        private void HideAnimation() {
            if (ContentView == null || !IsNotificationShown || HidingStarted) return;
            HidingStarted = true;
            // Reverses the show, going to the square and then to the point; only after the last
            // step is the content deactivated and destroyed and the flag cleared.
            this.AnimationPhase(Phase1, AnimationPhaseDuration,
                () => this.AnimationPhase(Phase0, AnimationPhaseDuration, () => {
                    ContentView.Active = false;
                    HidingStarted = false;
                    DestroyNotificationView();
                }));
        }

        public void AnimationPhase(NotificationPhase phase, float duration, Action next = null) {
            if (ContentView == null) return;
            // Size and position animate over the same duration, and the callback rides only on the
            // position animation.
            ContentView.SetSizeAnimated(phase.Size, duration);
            ContentView.SetPositionAnimated(phase.Position, duration, next);
        }
    }
}
