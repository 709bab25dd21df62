/*
 * Full-screen loading screen that pairs a background image and a tip message with a loading label
 * and a progress bar in a right-hand column. Initialize builds every child element, SetContentType
 * picks the image and message for one content type, and LayoutChildren recomputes positions
 * whenever NeedsLayoutChildren is set. Progress is either set directly or animated: the setters
 * store a ProgressInfo, and Update evaluates it each frame, then moves a shine highlight across
 * the filled part of the bar. Closing by button or Escape only raises CloseButtonClicked.
 */
#nullable enable

using System;

using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Drawing;

using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Loading
{
    /// <summary>
    /// A screen showing a loading animation and details about the upcoming training.
    /// </summary>
    public class TrainingLoadingScreenBase : BaseScreen
    {
        private const string ImagePathPrefix = "Images/Backgrounds/TrainingLoading/";

        /// <summary>
        /// These gaps are used both to place the elements and in GetContentHeight, so the two must
        /// stay in step or the vertical centering shifts.
        /// </summary>
        private const float LabelToBarSpace = 12f;
        private const float BarToMessageSpace = 48f;

        /// <summary>
        /// Shine speed in layout units per second. With a 240-wide bar and a 40-wide shine starting
        /// just left of the fill, one sweep covers 280 units, about 0.4 s.
        /// </summary>
        private const float ShineImageVelocity = 700f;

        protected UIRawImage image = null!;
        protected UIButton closeButton = null!;
        protected UIImage infoIcon = null!;
        protected UILabel loadingLabel = null!;
        protected UIProgressBar progressBar = null!;
        protected UIRawImage shineImage = null!;
        protected UILabel messageLabel = null!;

        /// <summary>
        /// The current animation, or null once SetProgressValue has set the value directly. A
        /// finished animation is kept and goes on writing its clamped target each frame.
        /// </summary>
        private ProgressInfo? progressInfo;

        /// <summary>
        /// Clock time of the last shine step. While the shine is hidden it holds the time of the
        /// last visible frame, so the next sweep starts at least a second after the previous one
        /// ended.
        /// </summary>
        private TimeSpan? shineUpdateTimestamp;

        public Action? CloseButtonClicked { get; set; }
        public bool ShownFromWorkouts { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            // Escape then goes through OnEscape, which raises the same callback as the close
            // button.
            CloseOnEscape = true;
            image = CreateImage(transform, nameof(image));
            closeButton = CreateCloseButton(transform, nameof(closeButton));
            infoIcon = CreateInfoIcon(transform, nameof(infoIcon));
            loadingLabel = CreateLoadingLabel(transform, nameof(loadingLabel));
            progressBar = CreateProgressBar(transform, nameof(progressBar));
            // The shine is a child of the fill view, which masks its children, so it only shows
            // over the filled part of the bar.
            shineImage = CreateShineImage(progressBar.FillView.transform, nameof(shineImage));
            messageLabel = CreateMessageLabel(transform, nameof(messageLabel));
        }

        public void SetContentType(TrainingLoadingScreenContentType contentType)
        {
            SetImage(GetImagePath(contentType));
            SetMessage(GetMessage(contentType));
        }

        public void SetProgressValue(float value)
        {
            progressBar.Value = value;

            // Clears any stored animation so Update does not overwrite the value just set.
            StopProgressAnimation();
        }

        public void SetProgressValueAnimated(float value, float duration)
        {
            // Starts from the bar's current value, so a new animation continues from wherever the
            // previous one had reached instead of jumping.
            progressInfo = new ProgressInfo
            {
                StartTimestamp = Clock.Now,
                StartValue = progressBar.Value,
                TargetValue = value,
                Duration = duration,
                IsFake = false
            };
        }

        public void SetProgressValueFake(float value, float duration)
        {
            // Same as the animated setter, but GetProgressValue then uses an easing curve that
            // nears the target ever more slowly and never quite reaches it.
            progressInfo = new ProgressInfo
            {
                StartTimestamp = Clock.Now,
                StartValue = progressBar.Value,
                TargetValue = value,
                Duration = duration,
                IsFake = true
            };
        }

        public override void OnEscape()
        {
            base.OnEscape();

            OnCloseButtonClicked();
        }

        protected override void Update()
        {
            base.Update();

            UpdateProgressBar();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The image fills the full height, keeps its aspect ratio and is anchored at the
            // origin.
            image.SetHeightPreserveAspect(Height);
            image.Position = Vector2.zero;

            closeButton.Top = 10f;
            closeButton.Right = Width - 10f;

            // The content column starts at 65% of the width, and the message gets the rest minus
            // two 25-unit margins. For Width 1920: contentWidth is 1248 and the text width is 1920
            // - 1248 - 50 = 622.
            var contentWidth = 0.65f * Width;
            var textAndIconWidth = Width - contentWidth - 2 * 25f;
            // The message must be sized before GetContentHeight reads its height; that height is
            // then capped at 450.
            messageLabel.TrimSize(textAndIconWidth);
            messageLabel.Height = Mathf.Min(messageLabel.Height, 450f);

            var totalContentHeight = GetContentHeight();

            // Centers the label, bar and message vertically as one block.
            loadingLabel.Top = (Height - totalContentHeight) / 2f;
            loadingLabel.Left = contentWidth;

            progressBar.Top = loadingLabel.Bottom + LabelToBarSpace;
            progressBar.Left = contentWidth;

            // The shine is 1 unit shorter than the bar, inset half a unit at the top and bottom,
            // and centered in it.
            shineImage.Height = progressBar.Height - 2 * 0.5f;
            shineImage.CenterY = progressBar.Height / 2f;

            messageLabel.Top = progressBar.Bottom + BarToMessageSpace;
            messageLabel.Left = contentWidth;

            infoIcon.Top = messageLabel.Top;
            infoIcon.Right = messageLabel.Left - 24f;
        }

        private void SetImage(string path)
        {
            // Resources.Load resolves the path under a Resources folder and returns null when
            // nothing is found, which leaves the image without a texture.
            image.Texture = Resources.Load<Texture>(path);
            NeedsLayoutChildren = true;
        }

        private void SetMessage(string text)
        {
            messageLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        ////////////////////////////////////
        /// Instructions & Progress Bar ////
        ////////////////////////////////////

        private void UpdateProgressBar()
        {
            if (progressInfo != null)
            {
                // Runs only while an animation is stored; otherwise the value set by
                // SetProgressValue stays.
                progressBar.Value = GetProgressValue();
            }

            UpdateProgressShine();
        }

        private void StopProgressAnimation()
        {
            progressInfo = null;
        }

        private void UpdateProgressShine()
        {
            if (shineImage.Hidden)
            {
                // No sweep starts on an empty bar.
                if (progressBar.Value <= 0) return;

                // A sweep starts on first use, or more than one second after the previous sweep's
                // last step.
                var timeSinceLastUpdate = shineUpdateTimestamp == null || Clock.SecondsSince((TimeSpan)shineUpdateTimestamp) > 1;
                if (timeSinceLastUpdate)
                {
                    shineImage.Hidden = false;
                    // Right = 0 puts the shine just left of the fill view's origin, so it slides
                    // in from outside.
                    shineImage.Right = 0;
                    shineUpdateTimestamp = Clock.Now;
                }
            }
            else
            {
                // Moves by speed times the time since the previous frame, so the speed does not
                // depend on frame rate; at 60 fps that is about 11.7 units per frame.
                var seconds = shineUpdateTimestamp == null ? 0f : (float)Clock.SecondsSince((TimeSpan)shineUpdateTimestamp);
                shineImage.Left += ShineImageVelocity * seconds;
                shineUpdateTimestamp = Clock.Now;
                // Hidden once its left edge passes the bar's full width, that is, once it is
                // wholly beyond the bar.
                if (shineImage.Left > progressBar.Width)
                    shineImage.Hidden = true;
            }
        }

        private float GetProgressValue()
        {
            if (progressInfo == null)
            {
                return 0f;
            }

            var duration = progressInfo.Duration;
            // A zero or negative duration jumps straight to the target and avoids dividing by
            // zero.
            if (duration <= 0)
            {
                return progressInfo.TargetValue;
            }

            var timeElapsed = (float)Clock.SecondsSince(progressInfo.StartTimestamp);
            // Real animations move linearly: with a duration of 2 s, t is 0.5 after 1 s. Fake ones
            // use 1 - e^(-2·elapsed/duration): t is about 0.63 after 1 s and 0.86 after 2 s, and
            // it only approaches 1.
            var t = progressInfo.IsFake
                ? 1f - Mathf.Exp(-2f / duration * timeElapsed)
                : timeElapsed / duration;

            // The clamp holds the linear case at the target once the duration has passed.
            return Mathf.Lerp(progressInfo.StartValue, progressInfo.TargetValue, Mathf.Clamp01(t));
        }

        private float GetContentHeight()
        {
            return loadingLabel.Height + LabelToBarSpace + progressBar.Height + BarToMessageSpace + messageLabel.Height;
        }

        /// <summary>
        /// Close button pressed
        /// </summary>
        private void OnCloseButtonClicked()
        {
            CloseButtonClicked?.Invoke();
        }

        //////////////////////////
        /// Training content /////
        //////////////////////////

        private static string GetImagePath(TrainingLoadingScreenContentType contentType)
        {
            // Enum values without a case here throw ArgumentOutOfRangeException, so a new content
            // type needs a case both here and in GetMessage.
            switch (contentType)
            {
                case TrainingLoadingScreenContentType.Drafting:
                    return ImagePathPrefix + "drafting";

                case TrainingLoadingScreenContentType.Magnet:
                    return ImagePathPrefix + "magnet";

                case TrainingLoadingScreenContentType.OmniMode:
                    return ImagePathPrefix + "omni-mode";

                case TrainingLoadingScreenContentType.StravaSegments:
                    return ImagePathPrefix + "strava-segments";

                case TrainingLoadingScreenContentType.AvatarCustomization:
                    return ImagePathPrefix + "avatar-customization";

                case TrainingLoadingScreenContentType.WorkoutFtp:
                    return ImagePathPrefix + "workout-ftp";

                case TrainingLoadingScreenContentType.ExperienceAndCoins:
                    return ImagePathPrefix + "experience-and-coins";

                case TrainingLoadingScreenContentType.GarageShop:
                    return ImagePathPrefix + "garage-shop";

                case TrainingLoadingScreenContentType.IntegrateSydenor:
                    return ImagePathPrefix + "integrate-sydenor";

                default:
                    throw new ArgumentOutOfRangeException(nameof(contentType),
                        $"Not expected {nameof(contentType)} value: {contentType}");
            }
        }

        private string GetMessage(TrainingLoadingScreenContentType contentType)
        {
            switch (contentType)
            {
                case TrainingLoadingScreenContentType.Drafting:
                    return I18n.Dashboard.Get("trainingLoadingScreenDrafting");

                case TrainingLoadingScreenContentType.Magnet:
                    return I18n.Dashboard.Get("trainingLoadingScreenMagnet");

                case TrainingLoadingScreenContentType.OmniMode:
                    return I18n.Dashboard.Get("trainingLoadingScreenOmniMode");

                case TrainingLoadingScreenContentType.StravaSegments:
                    return I18n.Dashboard.Get("trainingLoadingScreenStravaSegments");

                case TrainingLoadingScreenContentType.AvatarCustomization:
                    return I18n.Dashboard.Get("trainingLoadingScreenAvatarCustomization");

                case TrainingLoadingScreenContentType.WorkoutFtp:
                    return I18n.Dashboard.Get("trainingLoadingScreenWorkoutFtp");

                case TrainingLoadingScreenContentType.ExperienceAndCoins:
                    return I18n.Dashboard.Get("trainingLoadingScreenExperienceAndCoins");

                case TrainingLoadingScreenContentType.GarageShop:
                    return I18n.Dashboard.Get("trainingLoadingScreenGarageShop");

                case TrainingLoadingScreenContentType.IntegrateSydenor:
                    return I18n.Dashboard.Get("trainingLoadingScreenIntegrateSydenor");

                default:
                    throw new ArgumentOutOfRangeException(nameof(contentType),
                        $"Not expected {nameof(contentType)} value: {contentType}");
            }
        }

        ////////////////////////
        ///// UI features //////
        ////////////////////////

        private UIRawImage CreateImage(Transform parent, string name)
        {
            return UIRect.Create<UIRawImage>(parent, name);
        }

        private UIButton CreateCloseButton(Transform parent, string name)
        {
            var btn = UIRect.Create<UIButton>(parent, name);
            btn.Icon = Resources.Load<Sprite>("Images/Workouts/Icons/icon-close");
            // A 44-unit hit area around a 14-unit icon.
            btn.Size = new Vector2(44f, 44f);
            btn.Image.Size = new Vector2(14f, 14f);
            btn.SetCornerRadius(float.MaxValue);
            btn.BackgroundColor = Colors.White;
            btn.ButtonComponent.colors = new ColorBlock
            {
                normalColor = Colors.Black80,
                highlightedColor = Colors.Blue,
                pressedColor = Colors.Black80,
                selectedColor = Colors.Blue,
                disabledColor = Colors.Gray,
                colorMultiplier = 1f,
                fadeDuration = 0.1f
            };

            // Clicks go through the same handler that Escape uses.
            btn.OnClick.AddListener(OnCloseButtonClicked);
            btn.AddComponent<MouseOverPointer>();
            return btn;
        }

        private UIImage CreateInfoIcon(Transform parent, string name)
        {
            var icon = UIRect.Create<UIImage>(parent, name);
            icon.Sprite = Resources.Load<Sprite>("Images/Icons/icon-info");
            icon.Size = new Vector2(32f, 32f);
            return icon;
        }

        private UILabel CreateLoadingLabel(Transform parent, string name)
        {
            var label = UIRect.Create<UILabel>(parent, name);
            label.Text = I18n.General.Get("loading");
            label.Font = Fonts.WorkSansBold;
            label.FontSize = 18f;
            label.Color = Colors.Yellow;
            label.Alignment = TextAnchor.MiddleCenter;
            label.EnableWordWrapping = false;
            label.OverflowMode = TextOverflowModes.Overflow;
            label.TrimSize();
            return label;
        }

        private UIProgressBar CreateProgressBar(Transform parent, string name)
        {
            var bar = UIRect.Create<UIProgressBar>(parent, name);
            bar.Size = new Vector2(240f, 8f);
            bar.BackgroundColor = Colors.White40;
            bar.FillView.BackgroundColor = Colors.Yellow;
            bar.SetCornerRadius(float.MaxValue);
            bar.NeedsLayoutChildren = true;
            bar.LayoutChildrenIfNeeded();
            bar.FillView.SetCornerRadius(float.MaxValue);
            bar.FillView.MaskChildren = true;
            return bar;
        }

        private UIRawImage CreateShineImage(Transform parent, string name)
        {
            var img = UIRect.Create<UIRawImage>(parent, name);
            var transparentColor = new Color(1f, 1f, 1f, 0f);
            var opaqueColor = new Color(1f, 1f, 1f, 0.8f);
            // A 40x1 texture fading from transparent to 80% white and back, stretched to the
            // shine's height.
            img.Texture = Graphics2DUtils.CreateHorizontalLinearGradientTexture(40, 1,
                new[] { transparentColor, opaqueColor, transparentColor },
                new float[] { 0f, 0.5f, 1f }, 0f, 1f);
            img.Width = 40f;
            img.Hidden = true;
            return img;
        }

        private UILabel CreateMessageLabel(Transform parent, string name)
        {
            var label = UIRect.Create<UILabel>(parent, name);
            label.Font = Fonts.WorkSansBold;
            label.FontSize = 28f;
            label.FontSizeMax = 28f;
            label.FontSizeMin = 20f;
            // Auto-sizing shrinks the text from 28 down to 20 before truncating whatever still
            // overflows.
            label.EnableAutoSizing = true;
            label.Color = Colors.White;
            label.Alignment = TextAnchor.UpperLeft;
            label.EnableWordWrapping = true;
            label.OverflowMode = TextOverflowModes.Truncate;
            return label;
        }

        /// <summary>
        /// One progress animation. Duration is in seconds, as it is compared against
        /// Clock.SecondsSince.
        /// </summary>
        private class ProgressInfo
        {
            public TimeSpan StartTimestamp;

            public float StartValue;

            public float TargetValue;

            public float Duration;

            public bool IsFake;
        }
    }
}
