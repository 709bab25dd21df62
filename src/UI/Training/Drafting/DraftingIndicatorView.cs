/*
 * Draws a drafting indicator: a dark rounded panel with a caption and the current saving, above a
 * black strip holding a fixed front rider icon, a movable back rider icon and a green gradient.
 * SetDraftingPositions rebuilds the gradient texture when the min, max and best distances change.
 * SetDraftingValue moves the back rider and rewrites the saving text on each call. Show and Hide
 * fade the whole view through Alpha. VisibilityChangedAction is invoked when a show begins or a
 * hide takes effect.
 */
using Sydenor.Backend.Training.Drafting;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.Maths;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Training.Drafting
{
    public class DraftingIndicatorView: UIView
    {
        private const string RiderIconPath = "Images/Icons/icon-cyclist";
        private const float AlphaAnimationDuration = 0.5f;

        /// <summary>
        /// Layout sizes: the view is 60 tall and its foreground strip 40, leaving a 20-unit band
        /// for the two labels.
        /// </summary>
        private readonly Vector2 DefaultSize = new Vector2(200f, 60f);
        private readonly Vector2 ForegroundSize = new Vector2(200f, 40f);
        private readonly Vector2 RiderImageSize = new Vector2(20f, 18f);
        private readonly Insets DefaultInsets = new Insets(20f, 0f, 20f, 0f);
        private readonly Insets LabelsInsets = new Insets(16f, 0f, 16f, 0f);

        private UIView foregroundView;
        private UILabel draftingLabel;
        private UILabel draftingValueLabel;
        private UIImage frontRiderImage;
        private UIImage backRiderImage;
        private UIRawImage gradientImage;

        /// <summary>
        /// Flags for a running fade. At most one is true after any call, since Show and Hide each
        /// stop the other's animation first.
        /// </summary>
        private bool showing;
        private bool hiding;

        /// <summary>
        /// Last values passed to SetDraftingPositions, kept so repeated identical calls skip
        /// rebuilding the texture. They start at zero.
        /// </summary>
        private float minDraftingDistance;
        private float maxDraftingDistance;
        private float bestDraftingDistance;

        public Action VisibilityChangedAction { get; set; }

        /// <summary>
        /// Stays true during a fade-in from zero, and during a fade-out until Alpha actually
        /// reaches 0.
        /// </summary>
        public bool IsVisible
        {
            get { return Alpha > 0 || showing; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16f);
            draftingLabel = LabelFactory.Create(
                transform,
                I18n.Training.Get("draftingIndicatorLabel"),
                12,
                Fonts.WorkSansBold
            );
            // Each label gets half the width minus its side inset and the band height: 200 / 2 -
            // 16 = 84 wide by 60 - 40 = 20 tall.
            draftingLabel.Size = new Vector2(DefaultSize.x / 2 - LabelsInsets.left, DefaultSize.y - ForegroundSize.y);
            draftingLabel.name = nameof(draftingLabel);
            draftingLabel.Alignment = TextAnchor.MiddleLeft;
            draftingLabel.Color = Colors.White;

            draftingValueLabel = LabelFactory.Create(transform, 12, Fonts.DriveMonoExtraBold);
            draftingValueLabel.Size = new Vector2(DefaultSize.x / 2 - LabelsInsets.right, DefaultSize.y - ForegroundSize.y);
            draftingValueLabel.name = nameof(draftingValueLabel);
            draftingValueLabel.Color = Colors.Green;
            draftingValueLabel.Alignment = TextAnchor.MiddleRight;

            // The rider icons and the gradient are children of this strip, so their positions are
            // relative to it.
            foregroundView = Create<UIView>(transform);
            foregroundView.Size = ForegroundSize;
            foregroundView.SetCornerRadius(16f);
            foregroundView.BackgroundColor = Colors.Black;

            gradientImage = CreateGradientImage(foregroundView.transform);
            gradientImage.name = nameof(gradientImage);
            gradientImage.Color = Colors.Green;

            frontRiderImage = CreateRiderImage(foregroundView.transform);
            frontRiderImage.name = nameof(frontRiderImage);
            
            backRiderImage = CreateRiderImage(foregroundView.transform);
            backRiderImage.name = nameof(backRiderImage);

            Size = DefaultSize;
        }

        public void Show(bool animated = false)
        {
            // A pending fade-out is stopped first so two animations are never driving Alpha at
            // once.
            if (hiding)
            {
                StopAlphaAnimation();
                hiding = false;
            }
            // Already fully shown: nothing to animate and no visibility event is raised.
            if (Alpha == 1f)
            {
                showing = false;
            }
            else if (animated)
            {
                // A fade-in that is already running is left alone rather than restarted.
                if (!showing)
                {
                    showing = true;
                    // Duration scales with the distance left to travel: from Alpha 0.4 the fade
                    // takes (1 - 0.4) * 0.5 = 0.3 seconds.
                    var duration = (1f - Alpha) * AlphaAnimationDuration;
                    SetAlphaAnimated(1f, duration, () =>
                    {
                        showing = false;
                    });
                    // Raised at the start of the fade, because IsVisible is already true once
                    // showing is set.
                    VisibilityChangedAction?.Invoke();
                }
            }
            else
            {
                Alpha = 1f;
                showing = false;
                VisibilityChangedAction?.Invoke();
            }
        }

        public void Hide(bool animated = false)
        {
            if (showing)
            {
                StopAlphaAnimation();
                showing = false;
            }
            if (Alpha == 0f)
            {
                hiding = false;
            }
            else if (animated)
            {
                if (!hiding)
                {
                    hiding = true;
                    // From Alpha 0.6 the fade-out lasts 0.6 * 0.5 = 0.3 seconds.
                    var duration = Alpha * AlphaAnimationDuration;
                    SetAlphaAnimated(0f, duration, () =>
                    {
                        hiding = false;
                        // Raised only when the fade ends, because IsVisible stays true while Alpha
                        // is above zero.
                        VisibilityChangedAction?.Invoke();
                    });
                }
            }
            else
            {
                Alpha = 0f;
                hiding = false;
                VisibilityChangedAction?.Invoke();
            }
        }

        public void SetDraftingValue(DraftingController draftingController, DraftingDisplayUnit displayUnit)
        {
            // Remaps the controller's distance with the same call SetDraftingPositions uses, so
            // the back rider and the gradient share one scale. A NaN result hides the back rider
            // and leaves the value label's last text in place.
            var distance = VTMath.Lerp(maxDraftingDistance, 0, 0, 1, draftingController.Distance);
            backRiderImage.Hidden = float.IsNaN(distance);
            if (backRiderImage.Hidden)
            {
                return;
            }
            backRiderImage.Right = GetX((distance));
            // Watt shows the formatted power saving. Any other unit shows the percent saving
            // truncated to an integer, so 12.8 becomes 12 %.
            draftingValueLabel.Text = displayUnit == DraftingDisplayUnit.Watt
                ? Units.FormatPower(draftingController.PowerSaving)
                : $"{(int) draftingController.PowerPercentSaving} %";
        }

        public void SetDraftingPositions(float minDist, float maxDist, float bestDist)
        {
            // Unchanged inputs return early so the texture isn't recreated on every repeated call.
            // Because the fields start at zero, a first call with all zeros builds no texture.
            if (minDist == minDraftingDistance && maxDist == maxDraftingDistance && bestDist == bestDraftingDistance)
            {
                return;
            }
            minDraftingDistance = minDist;
            maxDraftingDistance = maxDist;
            bestDraftingDistance = bestDist;

            // These map the stored distances onto the same [maxDraftingDistance, 0] scale the back
            // rider uses, so the far edge sits at 0 and the minimum distance at the near edge.
            var max = VTMath.Lerp(maxDraftingDistance, 0, 0, 1, minDraftingDistance);
            var best = VTMath.Lerp(maxDraftingDistance, 0, 0, 1, bestDraftingDistance);
            // The gradient's min end is fixed at 0, the far end of the remapped scale.
            gradientImage.Texture = CreateGradientTexture(0f, max, best);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            foregroundView.Layout(0.5f, 0f, 0.5f, 0f,  0f, 0f, 0f, 0f);
            
            // GetX(0) and GetX(1) are the two ends of the track: the front rider's right edge sits
            // at the GetX(1) end, and the gradient spans between the two.
            var frontDrafterX = GetX(0f);
            var backDrafterX = GetX(1f);

            frontRiderImage.Right = backDrafterX;
            frontRiderImage.CenterY = foregroundView.Height / 2;
            backRiderImage.CenterY = foregroundView.Height / 2;

            gradientImage.Width = backDrafterX - frontDrafterX;
            gradientImage.Left = frontDrafterX;
            gradientImage.CenterY = foregroundView.Height / 2;

            draftingLabel.Layout(0f, 1f, 0f, 1f, LabelsInsets.left, 0f, 0f, 0f);
            draftingValueLabel.Layout(1f, 1f, 1f, 1f, 0f, 0f, LabelsInsets.right, 0f);
        }

        /// <summary>
        /// Maps a 0–1 value onto the strip. The left margin is one inset plus one rider width, and
        /// the right margin is one inset in from Width; at the default width of 200 these are 40
        /// and 180.
        /// </summary>
        private float GetX(float value)
        {
            var leftMargin = DefaultInsets.left + RiderImageSize.x;
            var rightMargin = Width - DefaultInsets.right;
            return VTMath.Lerp(leftMargin, rightMargin, value);
        }

        private UIImage CreateRiderImage(Transform parent)
        {
            var riderImage = Create<UIImage>(parent);
            riderImage.Size = RiderImageSize;
            riderImage.Sprite = Resources.Load<Sprite>(RiderIconPath);
            riderImage.Color = Colors.White;
            riderImage.Tinted = true;
            return riderImage;
        }

        private UIRawImage CreateGradientImage(Transform parent)
        {
            var gradientImage = Create<UIRawImage>(parent);
            gradientImage.Height = RiderImageSize.y;
            gradientImage.Tinted = true;
            return gradientImage;
        }

        private Texture2D CreateGradientTexture(float min, float max, float best)
        {
            // One texel per unit of track width, in a single row that is clamped at the edges. At
            // the default width this gives 180 - 40 = 140 pixels.
            var width = (int) (GetX(1f) - GetX(0f));
            var texture = new Texture2D(width, 1, TextureFormat.ARGB32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            var colors = texture.GetPixels();
            for (var i = 0; i < width; i++)
            {
                // Alpha ramps up from min to best and down from best to max, then is clamped. With
                // min 0, best 0.5 and max 0.8, positions 0.25 and 0.65 both give 0.5, and anything
                // past 0.8 gives 0.
                var value = (float) i / (width - 1);
                if (value < best)
                {
                    value = (value - min) / (best - min);
                }
                else
                {
                    value = (max - value) / (max - best);
                }
                var alpha = Mathf.Clamp01(value);
                // Pixels are white, leaving the color to the image's green Color and the shape to
                // alpha.
                colors[i] = new Color(1, 1, 1, alpha);
            }
            texture.SetPixels(colors);
            // No mipmaps are updated and the CPU-side copy is released, so the texture can't be
            // read or written afterwards. A changed range therefore creates a new texture.
            texture.Apply(false, true);
            return texture;
        }
    }
}
