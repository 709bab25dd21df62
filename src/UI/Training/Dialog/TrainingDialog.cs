/*
 * Abstract base for in-training dialogs, showing a title, a footer line, the training time,
 * current power, heart rate and a main action button. Subclasses supply the title, the footer text
 * and the button through abstract and overridden factory methods, which are called during
 * Initialize. The live values start as "00:00:00" and "N/A" and are replaced only through
 * SetHeartRate, SetPower and SetTrainingTime, which take preformatted strings. Escape runs
 * EscapeAction when one is set and otherwise falls back to the base dialog behaviour.
 */
using System;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public abstract class TrainingDialog : BaseDialog
    {
        private const string IconsPathFormat = "Images/Icons/{0}";
        
        private const string powerIcon = "icon-power";
        private const string heartIcon = "icon-heart";
        private const int actionButtonWidth = 68;
                
        private UILabel dialogTitleLabel;
        private UILabel trainingTimeLabel;
        private UIImageLabel currentHeartRateImageLabel;     
        private UIImageLabel currentPowerImageLabel;

        public UILabel FooterInfoTextLabel { get; set; }
        protected abstract string GetDialogTitle();
        protected abstract string GetDialogFooterText();

        public Action EscapeAction { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // GetDialogTitle is called once here, so a subclass's title must be available when
            // Initialize runs.
            dialogTitleLabel = Factories.LabelFactory.Create(transform, GetDialogTitle(), 16);
            dialogTitleLabel.Color = Colors.White;
            dialogTitleLabel.name = "dialogTitleLabel";
            // The title overflows horizontally instead of wrapping and is truncated vertically,
            // keeping it on one line.
            dialogTitleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            dialogTitleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            
            // The footer may be null, as WarmUpDialog returns.
            FooterInfoTextLabel = Factories.LabelFactory.Create(transform, GetDialogFooterText(), 12);
            FooterInfoTextLabel.Color = Colors.LightGray;
            FooterInfoTextLabel.name = "FooterInfoTextLabel";
            
            trainingTimeLabel = Factories.LabelFactory.Create(transform, "00:00:00", 16, FontTypeFace.Monospaced);
            trainingTimeLabel.Alignment = TextAnchor.MiddleCenter;
            trainingTimeLabel.Color = Colors.White;
            trainingTimeLabel.name = "trainingTimeLabel";

            // Power and heart-rate labels share the same layout: an 80×44 box, a 12×12 gray icon,
            // a 65×25 left-aligned value and 5 units between icon and text.
            currentPowerImageLabel = ImageLabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            currentPowerImageLabel.Size = new Vector2(80, 44);
            currentPowerImageLabel.Label.Color = Colors.White;
            currentPowerImageLabel.Label.Size = new Vector2(65, 25);
            currentPowerImageLabel.Label.Alignment = TextAnchor.MiddleLeft;
            currentPowerImageLabel.Space = 5;
            currentPowerImageLabel.Image.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, powerIcon));
            currentPowerImageLabel.Image.Color = Colors.LightGray;
            currentPowerImageLabel.Image.Size = new Vector2(12, 12);
            currentPowerImageLabel.Text = "N/A";
            currentPowerImageLabel.name = "currentPowerImageLabel";

            currentHeartRateImageLabel = ImageLabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            currentHeartRateImageLabel.Size = new Vector2(80, 44);
            currentHeartRateImageLabel.Label.Color = Colors.White;
            currentHeartRateImageLabel.Label.Size = new Vector2(65, 25);
            currentHeartRateImageLabel.Label.Alignment = TextAnchor.MiddleLeft;
            currentHeartRateImageLabel.Space = 5;
            currentHeartRateImageLabel.Image.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, heartIcon));
            currentHeartRateImageLabel.Image.Color = Colors.LightGray;
            currentHeartRateImageLabel.Text = "N/A";
            currentHeartRateImageLabel.Image.Size = new Vector2(12, 12);
            currentHeartRateImageLabel.name = "currentHeartRateImageLabel";
            
            // The main button comes from the subclass; it is given a minimum width of 68 and
            // 5-unit insets before its preferred width is computed.
            MainButton = CreateMainButton(transform);
            MainButton.MinWidth = actionButtonWidth;
            MainButton.LeftInset = 5;
            MainButton.RightInset = 5;
            MainButton.SetPreferredWidth();
            MainButton.name = "MainButton";   
            // The click action is read when the click happens, so it may be assigned after
            // Initialize.
            MainButton.OnClick.AddListener(() =>
            {
                MainButtonClickAction?.Invoke();
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);

            // The footer spans the full dialog width and is anchored to the bottom edge.
            FooterInfoTextLabel.Size = new Vector2(Width, 16);
            FooterInfoTextLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            trainingTimeLabel.Size = new Vector2(82, 27);
            trainingTimeLabel.Layout(0, 0, 0, 0, 0, 0, 0, 0);

            currentPowerImageLabel.Layout(0.5f, 0.5f, 0, 0.5f, 60, 20, 0, 0);
            // Power is anchored on the left and heart rate on the right, both at the vertical
            // middle.
            currentHeartRateImageLabel.Layout(0.5f, 0.5f, 1, 0.5f, 0, 20, 30, 0);
            
            MainButton.Layout(1, 0, 1, 0, 0, 8, 6, 0);
        }

        public void SetHeartRate(string text)
        {
            this.currentHeartRateImageLabel.Text = text;
        }
        public void SetPower(string text)
        {
            this.currentPowerImageLabel.Text = text;
        }
        public void SetTrainingTime(string text)
        {
            this.trainingTimeLabel.Text = text;
        }
        
        /// <summary>
        /// Setting EscapeAction replaces the default escape handling entirely.
        /// </summary>
        public override void OnEscape()
        {
            if (EscapeAction != null)
            {
                EscapeAction.Invoke();
            }
            else
            {
                base.OnEscape();
            }
        }
    }
}
