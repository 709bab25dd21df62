/*
 * Builds a career card: a title with the current level icon and a details button along the top,
 * the current and next main level images with their names and points on the left and right, and a
 * progress bar with a points-to-next-level label between them. Initialize creates every child
 * once. The public setters change content, and most of them set NeedsLayoutChildren so that
 * LayoutChildren places the children again against the current Width and Height. Until an image
 * has loaded it is cleared and tinted to the card background, and its Loaded callback paints it
 * white. SetLastMainLevelMode hides the whole next-level side.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerView : UIView
    {
        /// <summary>
        /// Sets the starting Size only; LayoutChildren works from the live Width and Height, so the
        /// content follows any later resize.
        /// </summary>
        private const float ReferenceWidth = 976;
        private const float ReferenceHeight = 350;

        private UILabel titleLabel;
        private UICachedRawImageView currentLevelImage;

        public UIButton DetailsButton { get; private set; }

        private UICachedRawImageView currentMainLevelImage;
        private UILabel currentMainLevelNameLabel;
        private CareerPointsView currentMainLevelCareerPointsView;
        private UICachedRawImageView nextMainLevelImage;
        private UILabel nextMainLevelNameLabel;
        private CareerPointsView nextMainLevelCareerPointsView;
        private CareerProgressView careerProgressView;
        private UILabel careerPointsToNextLevelLabel;

        /// <summary>
        /// Read at click time, so it can be assigned or replaced after Initialize; when it is null
        /// a click does nothing.
        /// </summary>
        public System.Action CareerDetailAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(ReferenceWidth, ReferenceHeight);
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16f);

            titleLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            // The title wraps and truncates instead of overflowing; LayoutChildren caps its width
            // so it never reaches the current level icon or the button.
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Font = Fonts.Workouts.BarlowCondensed500;
            titleLabel.FontSize = 40;
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Text = I18n.Other.Get("profileCareer").ToUpper();

            currentLevelImage = UIRect.Create<UICachedRawImageView>(transform);
            currentLevelImage.name = "currentLevelImage";
            currentLevelImage.Size = new Vector2(48, 48);
            // Loaded runs the tint again once the download finishes. The direct call below sets
            // the empty starting state before any URL is given.
            currentLevelImage.Loaded = () => {
                UpdateCachedRawImageColor(currentLevelImage);
            };
            UpdateCachedRawImageColor(currentLevelImage);

            DetailsButton = ButtonFactory.Workouts.CreateMalachite(
                transform,
                text: I18n.Other.Get("profileDetails"),
                icon: null,
                size: ButtonSize.Small,
                style: ButtonFactory.Workouts.ButtonStyle.Plain,
                iconPosition: IconPosition.Left
                );
            DetailsButton.name = "DetailsButton";
            DetailsButton.OnClick.AddListener(() => {
                CareerDetailAction?.Invoke();
            });

            currentMainLevelImage = CreateMainLevelImage();
            currentMainLevelImage.name = "currentMainLevelImage";
            currentMainLevelImage.Loaded = () => {
                UpdateCachedRawImageColor(currentMainLevelImage);
            };
            UpdateCachedRawImageColor((currentMainLevelImage));

            currentMainLevelNameLabel = CreateCareerLevelLabel();
            currentMainLevelNameLabel.name = "currentMainLevelNameLabel";

            currentMainLevelCareerPointsView = CreateCareerLevelCareerPointsView();
            currentMainLevelCareerPointsView.name = "currentMainLevelCareerPointsView";

            nextMainLevelImage = CreateMainLevelImage();
            nextMainLevelImage.name = "nextMainLevelImage";
            nextMainLevelImage.Loaded = () => {
                UpdateCachedRawImageColor(nextMainLevelImage);
            };
            UpdateCachedRawImageColor((nextMainLevelImage));

            nextMainLevelNameLabel = CreateCareerLevelLabel();
            nextMainLevelNameLabel.name = "nextMainLevelNameLabel";
            // The next level name is dimmed, while the current one keeps the bright color from
            // CreateCareerLevelLabel.
            nextMainLevelNameLabel.Color = Colors.Workouts.White40;

            nextMainLevelCareerPointsView = CreateCareerLevelCareerPointsView();
            nextMainLevelCareerPointsView.name = "nextMainLevelCareerPointsView";

            careerProgressView = UIRect.Create<CareerProgressView>(transform);
            careerProgressView.name = "careerProgressView";

            careerPointsToNextLevelLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto400);
            careerPointsToNextLevelLabel.name = "careerPointsToNextLevelLabel";
            // Rich text lets tags in the localized format string render as styling instead of
            // showing as text.
            careerPointsToNextLevelLabel.RichText = true;
        }

        /// <summary>
        /// Any value of zero or below clears the label instead of showing a count.
        /// </summary>
        public void SetPointsToNextLevel(int pointsToNextLevel)
        {
            if (pointsToNextLevel > 0) {
                careerPointsToNextLevelLabel.Text = string.Format(I18n.Other.Get("experienceToNextLevel"), pointsToNextLevel);
            } else {
                careerPointsToNextLevelLabel.Text = string.Empty;
            }
            // TrimSize fits the label to its new text before LayoutChildren centers it under the
            // progress bar.
            careerPointsToNextLevelLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// If the new URL has not loaded yet, the image is cleared at once, and the Loaded callback
        /// paints it white later.
        /// </summary>
        public void SetCurrentLevelImage(string url)
        {
            currentLevelImage.Url = url;
            UpdateCachedRawImageColor(currentLevelImage);
        }

        public void SetCurrentMainLevelImage(string url)
        {
            currentMainLevelImage.Url = url;
            UpdateCachedRawImageColor(currentMainLevelImage);
        }

        public void SetCurrentMainLevelName(string name)
        {
            currentMainLevelNameLabel.Text = name;
            NeedsLayoutChildren = true;
        }

        public void SetCurrentMainLevelCareerPoints(int points)
        {
            currentMainLevelCareerPointsView.Set(points);
            NeedsLayoutChildren = true;
        }

        public void SetNextMainLevelImage(string url)
        {
            nextMainLevelImage.Url = url;
            UpdateCachedRawImageColor(nextMainLevelImage);
        }

        public void SetNextMainLevelName(string name)
        {
            nextMainLevelNameLabel.Text = name;
            NeedsLayoutChildren = true;
        }

        public void SetNextMainLevelCareerPoints(int points)
        {
            nextMainLevelCareerPointsView.Set(points);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// No layout request here, because the bar's size and position are set from the card
        /// geometry and not from these values.
        /// </summary>
        public void SetCareerProgress(int count, float progress)
        {
            careerProgressView.ProgressBarCount = count;
            careerProgressView.SetValue(progress);
        }

        /// <summary>
        /// Only hides or shows the next-level parts; the current-level side and the title row stay
        /// as they are.
        /// </summary>
        public void SetLastMainLevelMode(bool lastLevel)
        {
            careerPointsToNextLevelLabel.Hidden = lastLevel;
            nextMainLevelImage.Hidden = lastLevel;
            nextMainLevelNameLabel.Hidden = lastLevel;
            nextMainLevelCareerPointsView.Hidden = lastLevel;
            careerProgressView.Hidden = lastLevel;
        }

        private UICachedRawImageView CreateMainLevelImage()
        {
            UICachedRawImageView icon = UIRect.Create<UICachedRawImageView>(transform);
            icon.Size = new Vector2(128, 128);
            return icon;
        }

        private UILabel CreateCareerLevelLabel()
        {
            UILabel label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            label.VerticalOverflow = VerticalWrapMode.Truncate;
            label.Alignment = TextAnchor.MiddleCenter;
            label.Font = Fonts.Workouts.BarlowCondensed600;
            label.FontSize = 24;
            label.Color = Colors.Workouts.Jonquil;
            return label;
        }

        private CareerPointsView CreateCareerLevelCareerPointsView()
        {
            CareerPointsView view = UIRect.Create<CareerPointsView>(transform);
            view.SetStyle(PointsViewBase.StyleType.Medium);
            return view;
        }

        /// <summary>
        /// A loaded texture is drawn untinted. Otherwise any old texture is dropped and the view
        /// takes the card background color, so an empty slot blends into the card.
        /// </summary>
        private void UpdateCachedRawImageColor(UICachedRawImageView image)
        {
            if (image.IsLoaded) {
                image.Color = Color.white;
            } else {
                image.Texture = null;
                image.Color = BackgroundColor;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The button is anchored first because the title's available width is measured from
            // its Left.
            DetailsButton.Right = Width - 32;
            DetailsButton.Top = 32;

            titleLabel.TrimSize();
            // The 64 leaves 32 on each side of the level icon. Example: width 976 and a 120-wide
            // button give button left 824, so the title gets at most 824 - 32 - 64 - 48 = 680,
            // ending by x 712. The icon then spans 744 to 792, leaving 32 before the button.
            float titleWidth = DetailsButton.Left - 32 - (64 + currentLevelImage.Width);
            titleWidth = Mathf.Max(0, titleWidth);
            titleLabel.Width = Mathf.Clamp(titleLabel.Width, 0, titleWidth);
            titleLabel.Position = new Vector2(32, 32);

            currentLevelImage.Left = titleLabel.Right + 32;
            currentLevelImage.CenterY = titleLabel.CenterY;

            // The two large images sit 60 in from each side edge, centered vertically.
            currentMainLevelImage.Left = 60;
            currentMainLevelImage.CenterY = Height / 2;
            nextMainLevelImage.Right = Width - 60;
            nextMainLevelImage.CenterY = Height / 2;

            // The points views are trimmed and anchored 32 above the bottom first, because the
            // name labels are stacked 8 above their Top.
            currentMainLevelCareerPointsView.TrimSize();
            currentMainLevelCareerPointsView.CenterX = currentMainLevelImage.CenterX;
            currentMainLevelCareerPointsView.Bottom = Height - 32;
            nextMainLevelCareerPointsView.TrimSize();
            nextMainLevelCareerPointsView.CenterX = nextMainLevelImage.CenterX;
            nextMainLevelCareerPointsView.Bottom = Height - 32;

            currentMainLevelNameLabel.TrimSize();
            currentMainLevelNameLabel.CenterX = currentMainLevelImage.CenterX;
            // Centering under the image could push a wide name past the left inset, so its Left is
            // held at 32 or more; the next label is held inside Width - 32 the same way.
            currentMainLevelNameLabel.Left = Mathf.Max(32, currentMainLevelNameLabel.Left);
            currentMainLevelNameLabel.Bottom = currentMainLevelCareerPointsView.Top - 8;
            nextMainLevelNameLabel.TrimSize();
            nextMainLevelNameLabel.CenterX = nextMainLevelImage.CenterX;
            nextMainLevelNameLabel.Right = Mathf.Min(nextMainLevelNameLabel.Right, Width - 32);
            nextMainLevelNameLabel.Bottom = nextMainLevelCareerPointsView.Top - 8;

            careerProgressView.Height = 8;
            // The bar fills the gap between the big images minus 48. With width 976: 788 - 188 -
            // 48 = 552, centered so 24 is left on each side.
            careerProgressView.Width = Mathf.Max(0, nextMainLevelImage.Left - currentMainLevelImage.Right - 48);
            careerProgressView.Center = Size / 2;

            // The label is centered under the bar, 24 below it.
            careerPointsToNextLevelLabel.CenterX = careerProgressView.CenterX;
            careerPointsToNextLevelLabel.Top = careerProgressView.Bottom + 24;
        }
    }
}
