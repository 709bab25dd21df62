/*
 * Renders one row of the live-segment results list: name, elapsed time, the difference to the PR
 * and to the best time, length, ascent and average grade, plus a PR or KOM icon. The row does not
 * compute its column positions; it copies them from the matching labels of the shared Header, so
 * Header must be assigned before the first layout pass. Set fills the labels from a
 * LiveSegmentResult and, unless limited, compares the time with the PR and best times through
 * SetDifferenceTime. LayoutChildren then aligns every label to the header columns and fixes the
 * row size.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Training.LiveSegment;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.LiveSegments
{
    public class ActivityLiveSegmentView : UIView
    {
        private const string IconPrPath = "Images/Strava/icon-live-segment-pr";
        private const string IconKomPath = "Images/Strava/icon-live-segment-kom";
        private const string InvalidTime = "--:--";
        /// <summary>
        /// Row height in UI units; ActivityLiveSegmentsView multiplies it by the row count to size
        /// its list.
        /// </summary>
        public const int ItemSize = 50;
        public UIView HorizontalLine { get; private set; }
        public UIImage Icon { get; private set; }
        public UILabel NameLabel { get; private set; }
        public UILabel TimeLabel { get; private set; }
        public UILabel PrLabel { get; private set; }
        public UILabel BestLabel { get; private set; }
        public UILabel LengthLabel { get; private set; }
        public UILabel AscentLabel { get; private set; }
        public UILabel AverageGradeLabel { get; private set; }
        public Selectable SelectableComponent { get; private set; }
        public ActivityLiveSegmentsListHeaderView Header { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            HorizontalLine = Create<UIView>(transform);
            HorizontalLine.name = "HorizontalLine";
            HorizontalLine.Height = 1;
            HorizontalLine.BackgroundColor = Colors.Gray33;

            Icon = Create<UIImage>(transform);
            Icon.Size = new Vector2(22, 22);
            Icon.Hidden = true;

            NameLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            NameLabel.name = "NameLabel";
            NameLabel.Size = new Vector2(260, 24);
            NameLabel.Color = Colors.Workouts.White;
            NameLabel.Alignment = TextAnchor.MiddleLeft;

            TimeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            TimeLabel.name = "TimeLabel";
            TimeLabel.Size = new Vector2(55, 24);
            TimeLabel.Color = Colors.Workouts.White;
            TimeLabel.Alignment = TextAnchor.MiddleRight;

            PrLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            PrLabel.name = "PrLabel";
            PrLabel.Size = new Vector2(60, 24);
            PrLabel.Color = Colors.Workouts.White;
            PrLabel.Alignment = TextAnchor.MiddleRight;

            BestLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            BestLabel.name = "BestLabel";
            BestLabel.Size = new Vector2(60, 24);
            BestLabel.Color = Colors.Workouts.White;
            BestLabel.Alignment = TextAnchor.MiddleRight;

            LengthLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            LengthLabel.name = "LengthLabel";
            LengthLabel.Size = new Vector2(90, 24);
            LengthLabel.Color = Colors.Workouts.White;
            LengthLabel.Alignment = TextAnchor.MiddleRight;

            AscentLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            AscentLabel.name = "AscentLabel";
            AscentLabel.Size = new Vector2(80, 24);
            AscentLabel.Color = Colors.Workouts.White;
            AscentLabel.Alignment = TextAnchor.MiddleRight;

            AverageGradeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            AverageGradeLabel.name = "AverageGradeLabel";
            AverageGradeLabel.Size = new Vector2(90, 24);
            AverageGradeLabel.Color = Colors.Workouts.White;
            AverageGradeLabel.Alignment = TextAnchor.MiddleRight;

            SelectableComponent = this.AddComponent<Selectable>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Half of the current Height, which is only set to ItemSize at the end of this method.
            // All children are centred on this line.
            var height = Height / 2.0f;
            // The divider spans the header width less 15 on each side, is centred in the row and
            // sits on its top edge.
            HorizontalLine.Width = Header.Width - 30;
            HorizontalLine.CenterX = Width / 2.0f;
            HorizontalLine.Top = 0;

            Icon.Left = 25;
            Icon.CenterY = height;

            NameLabel.Left = Header.NameLabel.Left;
            NameLabel.CenterY = height;

            // When the name is wider than the fixed 260-wide label, it is cut to about Width / 7 -
            // 3 characters, assuming roughly 7 units per character. For example, 260 / 7 - 3 =
            // 34.1, so 34 characters plus "..." remain. Mathf.Min keeps the cut within the text
            // length.
            if (NameLabel.GetTrimmedSize().x > NameLabel.Width)
            {
                float minimumAvailableSpace = NameLabel.Width / 7 - 3;
                int length = Mathf.Min((int)minimumAvailableSpace, NameLabel.Text.Length);
                NameLabel.Text = NameLabel.Text.Substring(0, length) + "...";
            }

            TimeLabel.Left = Header.TimeLabel.Left;
            TimeLabel.CenterY = height;

            // The PR and best cells are 60 wide, while the header's are 25 and 38 wide, so they
            // line up by right edge, not left.
            PrLabel.Right = Header.PrLabel.Right;
            PrLabel.CenterY = height;

            BestLabel.Right = Header.BestLabel.Right;
            BestLabel.CenterY = height;

            LengthLabel.Left = Header.LengthLabel.Left;
            LengthLabel.CenterY = height;

            AscentLabel.Left = Header.AscentLabel.Left;
            AscentLabel.CenterY = height;

            AverageGradeLabel.Left = Header.AverageGradeLabel.Left;
            AverageGradeLabel.CenterY = height;

            // The row is always ItemSize tall and exactly as wide as the header.
            Height = ItemSize;
            Width = Header.Width;
        }

        public void Set(LiveSegmentResult segment, UnitSystem unitSystem, bool limited = false)
        {
            NameLabel.Text = segment.Name;
            // A NaN time marks a missing result and is shown as "--:--" instead of being
            // formatted.
            TimeLabel.Text = double.IsNaN(segment.Time)
                ? InvalidTime
                : TimeFormatter.Format(segment.Time, TimeFormat.Style3);
            LengthLabel.Text = Sydenor.Utils.Units.FormatDistance(segment.LengthMeters, unitSystem);
            AscentLabel.Text = Sydenor.Utils.Units.FormatClimb(segment.AscentMeters, unitSystem);
            // The grade is printed with default double formatting and is not rounded here.
            AverageGradeLabel.Text = $"{segment.AverageGrade} %";

            // A limited row hides both comparison cells and never shows an icon from this call.
            if (!limited)
            {
                bool isNewPr = SetDifferenceTime(PrLabel, segment.Time, segment.TimePr);
                bool isNewKom = SetDifferenceTime(BestLabel, segment.Time, segment.TimeBest);

                // A beaten best time takes priority over a beaten PR, so only the KOM icon shows
                // when both are beaten. The sprite is loaded from Resources on each call.
                if (isNewKom)
                {
                    Icon.Sprite = Resources.Load<Sprite>(IconKomPath);
                    Icon.Hidden = false;
                }
                else if (isNewPr)
                {
                    Icon.Sprite = Resources.Load<Sprite>(IconPrPath);
                    Icon.Hidden = false;
                }
            }
            else
            {
                PrLabel.Hidden = true;
                BestLabel.Hidden = true;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Writes the formatted gap between time and competitorTime into label and returns the
        /// isBetter flag reported by LiveSegmentResultHelper.GetDifferenceTime. A null result shows
        /// "--:--" and counts as not better.
        /// </summary>
        private bool SetDifferenceTime(PeldaRia.UI.UILabel label, double time, double competitorTime)
        {
            var displayDifferenceTime = LiveSegmentResultHelper.GetDifferenceTime(
                time, 
                competitorTime, 
                TimeFormat.Style16, 
                out bool isBetter);
            
            if (displayDifferenceTime == null)
            {
                label.Text = InvalidTime;
                return false;
            }
            
            label.Text = displayDifferenceTime;
            return isBetter;
        }
    }
}
