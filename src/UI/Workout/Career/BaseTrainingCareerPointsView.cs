/*
 * Base for career-point badges built from a coin icon, a points label and a circular progress
 * ring. Subclasses supply sizes, font and font size through the abstract properties, which
 * Initialize reads while creating the three children, so their values must be ready during base
 * initialization. SetProgress updates the label text, the ring fill and the ring color.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Career
{
    public abstract class BaseTrainingCareerPointsView : UIView
    {
        private const string CareerPointIconPath = "Images/Workouts/career-point";

        protected UILabel careerPointsLabel;
        protected UIImage iconView;
        protected UIImage progressBarImage;

        /// <summary>
        /// -1 marks that SetProgress has not run yet, so the first call never counts as a gain.
        /// </summary>
        protected int lastPoints = -1;

        public bool AllowsIconAutoRotation { get; set; }

        protected abstract Vector2 IconViewSize { get; }
        protected abstract int ProgressBarDiameter { get; }
        protected abstract float ProgressBarThickness { get; }
        protected abstract Vector2 PointsLabelSize { get; }
        protected abstract TMP_FontAsset PointsLabelFont { get; }
        protected abstract int PointsLabelFontSize { get; }

        protected override void Initialize()
        {
            base.Initialize();

            iconView = CreateIconView();
            careerPointsLabel = CreatePointsLabel();
            progressBarImage = CreateProgressBarImage();
        }

        public virtual void SetProgress(int points, float levelProgress, Color currentLevelColor)
        {
            // Rotation is considered only when it is enabled and the points rose since the
            // previous call, as with 120 after 100; equal or lower values do not trigger it.
            if (AllowsIconAutoRotation && lastPoints != -1 && points > lastPoints)
                RotateIcon();

            lastPoints = points;

            careerPointsLabel.Text = CareerHelper.FormatCareerPoints(points);
            // levelProgress is the radial fill fraction: 0.25 shows a quarter ring, drawn
            // clockwise from the right.
            progressBarImage.FillAmount = levelProgress;
            progressBarImage.Color = currentLevelColor;
        }

        public void RotateIcon()
        {
        }

        protected UIImage CreateIconView()
        {
            UIImage iconView = UIRect.Create<UIImage>(transform, "iconView");

            iconView.Size = IconViewSize;
            iconView.Sprite = Resources.Load<Sprite>(CareerPointIconPath);

            return iconView;
        }

        protected UILabel CreatePointsLabel()
        {
            UILabel label = LabelFactory.Create(transform, PointsLabelFontSize, PointsLabelFont);
            label.name = "careerPointsLabel";

            label.Size = PointsLabelSize;
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.Alignment = TextAnchor.MiddleLeft;

            return label;
        }

        protected UIImage CreateProgressBarImage()
        {
            int diameter = ProgressBarDiameter;
            float thickness = ProgressBarThickness;

            UIImage progressBarImage = UIRect.Create<UIImage>(transform);
            progressBarImage.name = "progressBarImage";
            // Starts clear with zero fill, so the ring stays invisible until SetProgress supplies
            // a color and a fill amount.
            progressBarImage.Color = Colors.Clear;

            progressBarImage.Size = new Vector2(diameter, diameter);

            // Square sprite whose Vector4 has every component at half the diameter (35.5 for 71),
            // built with the ring thickness.
            progressBarImage.Sprite = UIUtils.CreateSprite(diameter, diameter, diameter * 0.5f * Vector4.one, thickness);
            progressBarImage.ImageType = Image.Type.Filled;

            progressBarImage.FillMethod = Image.FillMethod.Radial360;
            progressBarImage.FillOrigin = (int)Image.Origin360.Right;
            progressBarImage.FillClockwise = true;
            progressBarImage.FillAmount = 0;

            return progressBarImage;
        }
    }
}
