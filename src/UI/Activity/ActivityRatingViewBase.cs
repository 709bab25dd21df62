/*
 * Dark rounded card that shows a localised title, an info line and an interactive rating control,
 * with a spinner that can cover the whole card. Subclasses give the width and height. Set connects
 * rating changes to a callback: a repeated value is dropped, and a new value shows the spinner
 * before the callback runs. Callers hide the spinner with SetWaitingIndicator(false) when they are
 * done, because nothing in this class hides it.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityRatingViewBase : UIView
    {
        protected UILabel titleLabel;
        protected UILabel infoTextLabel;
        public InteractiveRatingView RatingView;
        private UIWaitingIndicatorView waitingIndicator;
        /// <summary>
        /// Starts at 0, so a first rating of 0 is treated as a repeat and is not sent.
        /// </summary>
        private int lastRating;
        
        protected abstract int ViewHeight { get; }
        
        protected abstract int ViewWidth { get; }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.UpperLeft;
            titleLabel.Size = new Vector2(263, 32);
            titleLabel.Text = I18n.Other.Get("activityDetailRatingLabel");

            infoTextLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            infoTextLabel.name = "infoTextLabel";
            infoTextLabel.Color = Colors.White50;
            infoTextLabel.Alignment = TextAnchor.UpperLeft;
            infoTextLabel.Size = new Vector2(262, 21);
            infoTextLabel.Text = I18n.Other.Get("activityDetailRatingInfoLabel");

            RatingView = UIRect.Create<InteractiveRatingView>(transform);
            RatingView.name = "RatingView";

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.name = "waitingIndicator";
            waitingIndicator.SetTarget(this);
        }

        /// <summary>
        /// Replaces any handler set earlier, so only the latest callback receives ratings; the
        /// callback must not be null, because it is invoked without a null check.
        /// </summary>
        public void Set(Action<int> sendRatingAction)
        {
            RatingView.RatingChangedAction = i =>
            {
                // For example, picking 4 sends 4, picking 4 again does nothing, and then picking 3
                // sends 3.
                if (i == lastRating)
                {
                    return;
                }

                // The value is recorded before sending, so the same rating is not sent twice while
                // the first send is still running.
                lastRating = i;
                SetWaitingIndicator(true);
                sendRatingAction.Invoke(i);
            };
        }

        public void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Fixed at 351x44 on each layout, then placed centred horizontally with a 15 px offset
            // in the last argument.
            RatingView.Size = new Vector2(351, 44);
            RatingView.Layout(0.5f, 1, 0.5f, 1, 0,0, 0, 15);
        }
    }
}
