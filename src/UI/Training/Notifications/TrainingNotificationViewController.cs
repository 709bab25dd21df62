/*
 * Queues notification data and drives the attached TrainingNotificationView from Update, showing
 * one item at a time. A single countdown is reused: while an item is shown it counts that item's
 * display time, and after a hide it counts a two-second gap if more items are waiting. When the
 * countdown ends, the controller hides whatever is shown or, when nothing is, dequeues and shows
 * the next item.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Training.Notifications {
    public class TrainingNotificationViewController : ViewController {
        public const float DefaultShowTime = 5.0f;
        
        private const float WaitTime = 2f;
        
        private readonly Queue<INotificationData> queue = new Queue<INotificationData>();

        private float timeRemaining = 0;
        
        
        private TrainingNotificationView view;

        private INotificationData currentShowingNotification;
        
        protected override void Awake() {
            base.Awake();
            view = GetComponent<TrainingNotificationView>();
        }

        public void Update() {
            // There is nothing to do when the queue is empty and either no notification is shown
            // or one is already hiding.
            if (queue.Count <= 0 &&
                (view == null || !view.IsNotificationShown || view.HidingStarted)) return;

            if (timeRemaining > 0f) {
                timeRemaining -= Time.deltaTime;
                return;
            }

            if (view.IsNotificationShown) {
                view.HideNotification();
                currentShowingNotification = null;
                // No gap is needed when the queue is empty.
                timeRemaining = queue.Count > 0 ? WaitTime : 0f;
            } else {
                currentShowingNotification = queue.Dequeue();
                view.ShowNotification(currentShowingNotification);
                // Any ShowTime under 1, including 0 and negatives, falls back to five seconds; a
                // ShowTime of 8 stays 8.
                if (currentShowingNotification.ShowTime == 0f || currentShowingNotification.ShowTime < 1f) {
                    timeRemaining = DefaultShowTime;
                }
                else {
                    timeRemaining = currentShowingNotification.ShowTime;
                }
                
            }
        }

        public void AddNotification(INotificationData data, bool allowDuplicates = true) {
            if (view == null || data == null) return;
            
            if (allowDuplicates || !ContainsDuplicates(data)) {
                queue.Enqueue(data);
            }
        }

        /// <summary>
        /// Compares runtime types only, so two different data of the same class count as
        /// duplicates, whether one is shown or queued.
        /// </summary>
        private bool ContainsDuplicates(INotificationData data) {
            var notificationType = data.GetType();
            if (currentShowingNotification != null && currentShowingNotification.GetType().Equals(notificationType))
                return true;
            
            if (queue.Any(d => d.GetType().Equals(notificationType)))
                return true;

            return false;
        }
    }
}
