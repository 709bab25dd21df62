/*
 * An error screen with a centred image, a localized connection-failure label, and Quit and Retry
 * buttons side by side below it. Callers react by setting QuitAction and RetryAction. Each
 * button's click invokes its action, and does nothing while the action is unset. LayoutChildren
 * stacks the rows from a fixed top and centres the button pair as one block.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using NLog;

namespace Sydenor {
    
    public class MandatoryDataErrorView : UIView {
        protected override void Initialize() {
            base.Initialize();

            image = Create<UIImage>(transform);
            image.name = "image";
            image.Sprite = Resources.Load<Sprite>(ErrorImagePath);
            image.Size = new Vector2(ErrorImageSize, ErrorImageSize);
            image.PreserveAspect = true;

            label = LabelFactory.Create(transform, I18n.Other.Get("connectionFailed"), ButtonsSpacing, Fonts.Workouts.Roboto700);
            label.name = "label";
            // The font is replaced after creation, and TrimSize comes after that so the label is
            // measured with the final font.
            label.Font = Fonts.WorkSansBold;
            label.TrimSize();

            QuitButton = ButtonFactory.Workouts.CreateBlack(transform, I18n.Other.Get("menuQuit"));
            QuitButton.name = nameof(QuitButton);
            // The lambda reads QuitAction at click time, so an action assigned after Initialize
            // still runs.
            QuitButton.OnClick.AddListener(() => QuitAction?.Invoke());
            
            RetryButton = ButtonFactory.Workouts.CreateJonquil(transform, I18n.Other.Get("videoManagerRetry"));
            RetryButton.name = nameof(RetryButton);
            RetryButton.OnClick.AddListener(() => RetryAction?.Invoke());
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            image.CenterX = Width / 2;
            // A fixed top offset, not a centred one; the rows below all follow from the image's
            // bottom.
            image.Top = 368;
            
            label.CenterX = image.CenterX;
            label.Top = image.Bottom + ButtonsSpacing;

            // The two buttons and the 24-unit gap are centred as one block. With Width 1080 and
            // two 200-wide buttons, the block is 424 wide and leftInset is 328.
            float allButtonsWidth = QuitButton.Width + RetryButton.Width + ButtonsSpacing;
            float leftInset = (Width - allButtonsWidth) / 2f;
            QuitButton.Top = label.Bottom + 40;
            QuitButton.Left = leftInset;
            
            RetryButton.Top = label.Bottom + 40;
            // Anchoring Right at the mirrored inset keeps the gap at 24 even if the buttons differ
            // in width.
            RetryButton.Right = Width - leftInset;
        }

        public UIButton QuitButton { get; private set; }

        public UIButton RetryButton { get; private set; }

        public Action QuitAction { get; set; }

        public Action RetryAction { get; set; }

        private const string ErrorImagePath = "Images/Workouts/ilu-empty-state-error";
        private const int ErrorImageSize = 200;
        private const int ButtonsSpacing = 24;

        private UIImage image;
        private UILabel label;
    }
}
