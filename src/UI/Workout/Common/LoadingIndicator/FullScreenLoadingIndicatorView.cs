/*
 * Covers its area with a dark backdrop and shows a column centered both ways: a 200x200 animated
 * loading indicator, then an optional message, then an optional cancel button. SetMessage and
 * SetCancelAction show or hide the label and the button, then request a relayout. GetContentHeight
 * measures the visible column, and LayoutChildren places it from the top down with the same
 * spacing rules, so the two must change together.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    public class FullScreenLoadingIndicatorView : UIView
    {
        #region Static

        private const int AnimationSpacing = 24;
        private const int MessageSpacing = 40;

        #endregion

        #region Fields

        private LoadingIndicatorView loadingIndicatorView;
        private UILabel messageLabel;
        private UIButton cancelButton;

        #endregion

        #region Initialization

        protected override void Initialize()
        {
            base.Initialize();
            
            BackgroundColor = Colors.Workouts.Black80;

            loadingIndicatorView = Create<LoadingIndicatorView>(transform);
            loadingIndicatorView.name = "loadingIndicatorView";
            loadingIndicatorView.Size = new Vector2(200, 200);
            
            messageLabel = LabelFactory.Create(transform, AnimationSpacing, Fonts.Workouts.Roboto700);
            messageLabel.name = "messageLabel";
            messageLabel.Color = Colors.Workouts.White;
            // The message stays on one line rather than wrapping.
            messageLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            messageLabel.Hidden = true;
            
            cancelButton =  ButtonFactory.Workouts.CreateJonquil(transform, I18n.General.Get("cancelButton"), null, ButtonSize.Plain,
                ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
            cancelButton.name = "cancelButton";
            cancelButton.Hidden = true;
        }

        public void SetCancelAction(Action action)
        {
            // Clearing first keeps at most one cancel action bound across repeated calls, and
            // passing null hides the button.
            cancelButton.OnClick.RemoveAllListeners();
            if (action != null)
            {
                cancelButton.OnClick.AddListener(action.Invoke);
                cancelButton.Hidden = false;
            }
            else 
                cancelButton.Hidden = true;
            
            NeedsLayoutChildren = true;
        }

        public void SetMessage(string text)
        {
            messageLabel.Text = text;
            // Null or empty text hides the label, which also drops it and its spacing from the
            // column height.
            messageLabel.Hidden = string.IsNullOrEmpty(text);
            messageLabel.TrimSize();
            
            NeedsLayoutChildren = true;
        }

        public UIButton GetCancelButton() => cancelButton;

        #endregion

        #region Private Methods

        private float GetContentHeight()
        {
            var height = loadingIndicatorView.Height;

            // Worked example with indicator 200, label 30 and button 50, all visible: 200 + 24 +
            // 30 + 50 + 40 = 344. With only the indicator showing, the height is 200.
            if (!messageLabel.Hidden || !cancelButton.Hidden) height += AnimationSpacing;

            if (!messageLabel.Hidden) height += messageLabel.Height;

            if (!cancelButton.Hidden) height += cancelButton.Height;

            if (!messageLabel.Hidden && !cancelButton.Hidden) height += MessageSpacing;

            return height;
        }
        
        #endregion

        #region LayoutChildren

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var centerX = Width / 2f;

            // In a 1000-high view holding the 344-high column above, the indicator starts at 328,
            // the label at 552 and the button at 622, and the column ends at 672.
            var contentTop = (Height - GetContentHeight()) / 2;
            
            loadingIndicatorView.CenterX = centerX;
            loadingIndicatorView.Top = contentTop;
            contentTop = loadingIndicatorView.Bottom + AnimationSpacing;
            
            if (!messageLabel.Hidden)
            {
                messageLabel.CenterX = centerX;
                messageLabel.Top = contentTop;
                contentTop = messageLabel.Bottom + MessageSpacing;
            }

            if (!cancelButton.Hidden)
            {
                cancelButton.CenterX = centerX;
                cancelButton.Top = contentTop;
            }
        }

        #endregion
    }
}
