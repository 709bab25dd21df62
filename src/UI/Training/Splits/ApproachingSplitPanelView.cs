/*
 * Shows the panel for a split the rider is approaching: the split's name and its distance along
 * the route, the distance still left to reach it, and a bar that fills over the last stretch
 * before it. Set stores the split distance and writes its label. UpdatePanel is then called with
 * the rider's distance to refresh the remaining distance and the bar. Both methods only flag
 * NeedsLayoutChildren, and LayoutChildren resizes and places the labels on the next layout pass.
 * Set has to run before UpdatePanel, because both the remaining distance and the progress are
 * computed from the stored split distance, which stays 0 until then.
 */
using Sydenor.UI.Factories;
using UnityEngine;
using PeldaRia.UI;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.Splits
{
    public class ApproachingSplitPanelView : SplitPanelViewBase
    {
        // Constants

        const double SplitDisplayDistance = 500;  // [m] - The distance that the split panel is displayed

        // Fields

        UILabel splitDistanceLabel;
        UILabel splitDistanceUnitsLabel;

        UILabel distanceToSplitLabel;
        UILabel distanceToSplitUnitsLabel;

        UISlider splitProgressSlider;

        /// <summary>
        /// Position of the split along the route, in the same units as the rider distance passed to
        /// UpdatePanel.
        /// </summary>
        double splitDistance;

        // Life Cycle

        protected override void Initialize()
        {
            base.Initialize();

            // The starting texts are replaced by Set (split distance) and UpdatePanel (distance to
            // split).
            splitDistanceLabel = LabelFactory.Create(transform, "1.29", 28, FontTypeFace.Monospaced);
            splitDistanceLabel.Size = new Vector2(76, 30);
            splitDistanceLabel.Color = Colors.White;
            splitDistanceLabel.Alignment = TextAnchor.MiddleRight;

            // The unit labels are children of their value labels, so the Layout calls in
            // LayoutChildren place each unit next to its number rather than against the panel.
            splitDistanceUnitsLabel = LabelFactory.Create(splitDistanceLabel.transform, "km", 19, FontTypeFace.Proportional);
            splitDistanceUnitsLabel.Size = new Vector2(35, 25);
            splitDistanceUnitsLabel.Color = Colors.White;
            splitDistanceUnitsLabel.Alignment = TextAnchor.MiddleLeft;

            distanceToSplitLabel = LabelFactory.Create(transform, "500", 28, FontTypeFace.Monospaced);
            distanceToSplitLabel.Size = new Vector2(80, 30);
            distanceToSplitLabel.Color = Colors.White;
            distanceToSplitLabel.Alignment = TextAnchor.MiddleRight;

            distanceToSplitUnitsLabel = LabelFactory.Create(distanceToSplitLabel.transform, "m", 19, FontTypeFace.Proportional);
            distanceToSplitUnitsLabel.Size = new Vector2(35, 25);
            distanceToSplitUnitsLabel.Color = Colors.White;
            distanceToSplitUnitsLabel.Alignment = TextAnchor.UpperLeft;

            splitProgressSlider = UIRect.Create<UISlider>(transform);
            // The width is taken from the panel's Width once, here, and LayoutChildren does not
            // resize the bar.
            splitProgressSlider.Size = new Vector2(Width - 20, 16);
            splitProgressSlider.Background.SetCornerRadius(6);
            splitProgressSlider.Background.BackgroundColor = Colors.White20;
            splitProgressSlider.Fill.SetCornerRadius(6);
            splitProgressSlider.Fill.BackgroundColor = Colors.Blue;
            // With the handle hidden, the slider shows only as a filled bar.
            splitProgressSlider.Handle.gameObject.SetActive(false);
        }

        // Functions

        public void Set(string splitName, double splitDistance, UnitSystem unitSystem)
        {
            SetSplitPanelTitle(splitName);

            this.splitDistance = splitDistance;
            // Element 0 is the formatted number and element 1 its unit, as the two label
            // assignments use them.
            string[] result = Utils.Units.FormatDistanceParts(splitDistance, unitSystem);
            splitDistanceLabel.Text = result[0];
            splitDistanceUnitsLabel.Text = result[1];

            NeedsLayoutChildren = true;
        }

        public void UpdatePanel(double riderDistance, UnitSystem unitSystem)
        {
            // This goes negative once the rider passes the split, and nothing here clamps it.
            string[] result = Utils.Units.FormatDistanceParts(splitDistance - riderDistance, unitSystem);
            distanceToSplitLabel.Text = result[0];
            distanceToSplitUnitsLabel.Text = result[1];

            splitProgressSlider.Value = (float)ComputeProgress(riderDistance);

            NeedsLayoutChildren = true;
        }

        // Layout

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The label is trimmed to its current text and then grown by 2 on each axis on every
            // layout, so its width follows each new value from Set.
            splitDistanceLabel.TrimSize();
            splitDistanceLabel.Size += new Vector2(2, 2);

            splitDistanceLabel.Layout(0, 0, 0, 0, 10, 16, 0, 0);
            splitDistanceUnitsLabel.Layout(1, 0.5f, 0, 0.5f, 2, 2, 0, 0);

            distanceToSplitLabel.Layout(1, 0, 1, 0, 0, 17, 36, 0);
            distanceToSplitUnitsLabel.Layout(1, 0.5f, 0, 0.5f, 4, 2, 0, 0);

            splitProgressSlider.Layout(0.5f, 0, 0.5f, 0, 0, 50, 0, 0);
        }

        protected override Color SetBackgroundColor()
        {
            return Colors.Black;
        }

        /// <summary>
        /// Maps the rider's distance to 0..1 across the SplitDisplayDistance metres before the
        /// split. For example, with a split at 1290 m, left = 790 and range = 500, so a rider at
        /// 1040 m gives 250 / 500 = 0.5. With a split at 300 m, left = -200, so range shrinks to
        /// 300 and left becomes 0, and a rider at 150 m also gives 0.5.
        /// </summary>
        private double ComputeProgress(double riderDistance)
        {
            double left  = splitDistance - SplitDisplayDistance;
            double range = SplitDisplayDistance;
            if (left < 0d)
            {
                // We may start the ride between SplitDisplayDistance to the split.
                // In that case the range shrinks to the split distance.
                range += left;
                left = 0d;
            }

            return (riderDistance - left) / range;
        }
    }
}
