/*
 * Shows a stack of rows, one per reading, each with an icon, an average and a maximum. The
 * controller reads the rider's sample buffer for power, cadence and heart rate about once per
 * second. It passes average and maximum on only when both are numbers. The container makes each
 * row on first use, fades it in, writes whole-number text and resizes the row. LayoutChildren
 * stacks the rows upward from the bottom edge. Each row is three 36-high segments whose widths
 * follow the measured text.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class PerformanceValuesViewController : ViewController
    {
        private static readonly TimeSpan updateInterval = TimeSpan.FromSeconds(1.0);
        public WorkoutRider SydenorRider { get; set; }

        private TimeSpan lastUpdate;
        private PerformanceValuesView view;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<PerformanceValuesView>();
        }

        private void Update()
        {
            if (SydenorRider == null)
            {
                return;
            }

            // This is the same one-second throttle as the other training controllers. It keeps
            // buffer reads and text changes off most frames.
            if (Clock.SecondsSince(lastUpdate) < updateInterval.TotalSeconds)
            {
                return;
            }

            UpdateValue(SydenorAttribute.Power);
            UpdateValue(SydenorAttribute.Cadence);
            UpdateValue(SydenorAttribute.HeartRate);

            lastUpdate = Clock.Now;
        }

        private void UpdateValue(SydenorAttribute attribute)
        {
            // An attribute without a buffer is skipped. A NaN average or maximum leaves that row
            // showing its previous numbers.
            var valuesBuffer = SydenorRider.GetSamplesBuffer(attribute);

            if (valuesBuffer == null)
            {
                return;
            }
                
            var avg = valuesBuffer.Average;
            var max = valuesBuffer.Maximum;
            if (!double.IsNaN(avg) && !double.IsNaN(max))
            {
                view.UpdateValue(attribute, avg, max);
            }
        }
    }

    public class PerformanceValuesView : UIRect
    {
        private const float VerticalSpacing = 8f;

        private readonly Dictionary<SydenorAttribute, PerformanceValueView> valueViews =
            new Dictionary<SydenorAttribute, PerformanceValueView>();

        public PerformanceValuesViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<PerformanceValuesViewController>();
        }

        private PerformanceValueView GetOrCreateValueView(SydenorAttribute attribute)
        {
            if (valueViews.ContainsKey(attribute))
            {
                return valueViews[attribute];
            }

            var valueView = Create<PerformanceValueView>(transform);
            // New rows start invisible and animate alpha up to 1, so a reading that appears
            // mid-workout fades in.
            valueView.Alpha = 0;
            valueView.SetAlphaAnimated(1, 0.5f);
            valueView.SetAttribute(attribute);
            valueViews.Add(attribute, valueView);
            // Laying out at once places the new row in the stack before its first text update.
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();

            return valueView;
        }

        public void UpdateValue(SydenorAttribute attribute, double avg, double max)
        {
            if (!ShowAttributeValue(attribute))
            {
                return;
            }

            PerformanceValueView valueView = GetOrCreateValueView(attribute);
            if (valueView == null)
            {
                return;
            }

            // "F0" rounds to no decimals, so an average of 152.6 shows as "153". TrimSize has to
            // come after UpdateValue because it reads the number label widths that UpdateValue has
            // just re-measured.
            valueView.UpdateValue(avg.ToString("F0"), max.ToString("F0"));
            valueView.TrimSize();
        }
        
        private bool ShowAttributeValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Speed || attribute == SydenorAttribute.Cadence || attribute == SydenorAttribute.Power || attribute == SydenorAttribute.HeartRate)
            {
                return true;
            }
            return false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (valueViews.Count == 0)
            {
                return;
            }

            // Each call sets a row's bottom to the running value and returns its top minus 8 as
            // the next row's bottom. With Height 120 and 36-high rows, heart rate spans 84 to 120,
            // power 40 to 76, and cadence ends at 32. A missing row leaves no gap.
            var bottom = Height;

            float PositionView(PerformanceValueView v)
            {
                v.Left = 0f;
                v.Bottom = bottom;
                return v.Top - VerticalSpacing;
            }

            PerformanceValueView valueView;
            if (valueViews.TryGetValue(SydenorAttribute.HeartRate, out valueView))
            {
                bottom = PositionView(valueView);
            }
            if (valueViews.TryGetValue(SydenorAttribute.Power, out valueView))
            {
                bottom = PositionView(valueView);
            }
            if (valueViews.TryGetValue(SydenorAttribute.Cadence, out valueView))
            {
                // Cadence is placed last, so the next bottom it returns is not needed.
                PositionView(valueView);
            }
        }
    }

    public class PerformanceValueView : UIView
    {
        private const string PowerIconPath = "Images/Workouts/Icons/icon-power";
        private const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        private const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";

        private const float HorizontalPadding = 12f;
        private const float HorizontalSpacing = 3f;
        private const float DefaultHeight = 36f;

        private UIView iconBackground;
        private UIImage iconImage;
        private UIView avgBackground;
        private UILabel avgLabel;
        private UILabel avgValueLabel;
        private UIView maxBackground;
        private UILabel maxLabel;
        private UILabel maxValueLabel;
        private float fixedWidthBase;

        protected override void Initialize()
        {
            base.Initialize();

            iconBackground = Create<UIView>(transform);
            iconBackground.BorderColor = Colors.Workouts.White;
            iconBackground.BorderWidth = 1;
            // The icon box is 12 + 16 + 12 = 40 wide and the full row height, with the 16-square
            // icon centred in it by LayoutChildren.
            iconBackground.Size = new Vector2(2f * HorizontalPadding + 16f, DefaultHeight);

            iconImage = Create<UIImage>(iconBackground.transform, "iconImage");
            iconImage.Size = new Vector2(16f, 16f);
            iconImage.PreserveAspect = true;
            
            avgBackground = Create<UIView>(transform);
            avgBackground.BackgroundColor = Colors.Workouts.White;

            avgLabel = LabelFactory.Create(avgBackground.transform, I18n.Workout.Get("avg").ToUpper() + ":", 16,
                Fonts.Workouts.Roboto500);
            avgLabel.TrimSize();
            avgLabel.Color = Colors.Workouts.Black;
            avgLabel.Alignment = TextAnchor.LowerLeft;
            avgLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            avgValueLabel = LabelFactory.Create(avgBackground.transform, 20, Fonts.Workouts.Roboto900);
            avgValueLabel.Color = Colors.Workouts.Black;
            avgValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            maxBackground = Create<UIView>(transform);
            maxBackground.BackgroundColor = Colors.Workouts.Black;

            maxLabel = LabelFactory.Create(maxBackground.transform, I18n.Workout.Get("max").ToUpper() + ":", 16,
                Fonts.Workouts.Roboto500);
            maxLabel.TrimSize();
            maxLabel.Color = Colors.Workouts.White;
            maxLabel.Alignment = TextAnchor.LowerLeft;
            maxLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            maxValueLabel = LabelFactory.Create(maxBackground.transform, 20, Fonts.Workouts.Roboto900);
            maxValueLabel.Color = Colors.Workouts.White;
            maxValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            // This is the width of everything except the icon box and the two number labels: both
            // captions, two gaps and four paddings. The captions do not change after this, so it
            // is computed once here.
            fixedWidthBase = avgLabel.Width + maxLabel.Width + 2f * HorizontalSpacing + 4f * HorizontalPadding;

            Height = PerformanceValueView.DefaultHeight;
        }

        public void SetAttribute(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                    iconImage.Sprite = Resources.Load<Sprite>(PowerIconPath);
                    break;
                case SydenorAttribute.HeartRate:
                    iconImage.Sprite = Resources.Load<Sprite>(HeartRateIconPath);
                    break;
                case SydenorAttribute.Cadence:
                    iconImage.Sprite = Resources.Load<Sprite>(CadenceIconPath);
                    break;
            }
        }

        public void UpdateValue(string avg, string max)
        {
            // The text is compared first, so an unchanged reading neither re-measures its label
            // nor requests another layout.
            if (!avgValueLabel.Text.Equals(avg))
            {
                avgValueLabel.Text = avg;
                avgValueLabel.TrimSize();
                NeedsLayoutChildren = true;
            }

            if (!maxValueLabel.Text.Equals(max))
            {
                maxValueLabel.Text = max;
                maxValueLabel.TrimSize();
                NeedsLayoutChildren = true;
            }
        }

        public void TrimSize()
        {
            // This equals the sum of the segment widths from LayoutChildren. With captions 40 and
            // 42 wide and numbers 30 and 36 wide, base is 136 and Width is 136 + 40 + 30 + 36 =
            // 242, matching segments of 40, 97 and 105.
            Width = fixedWidthBase + iconBackground.Width + avgValueLabel.Width + maxValueLabel.Width;
            Height = DefaultHeight;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            iconBackground.Position = Vector2.zero;
            iconImage.Center = iconBackground.Size * 0.5f;

            // A segment is number + caption + 3 + two paddings. The caption is placed 12 from the
            // left and the number ends 12 from the right, so the 3 is exactly the gap left between
            // them.
            avgBackground.Size =
                new Vector2(avgValueLabel.Width + avgLabel.Width + HorizontalSpacing + 2f * HorizontalPadding,
                    DefaultHeight);
            avgBackground.Position = iconBackground.Position + new Vector2(iconBackground.Width, 0);
            avgValueLabel.CenterY = avgBackground.Height * 0.5f;
            // The caption's bottom is raised by its font size divided by 16 (1 unit at size 16)
            // relative to the larger number.
            avgLabel.Bottom = avgValueLabel.Bottom - avgLabel.FontSize * 0.0625f;
            avgValueLabel.Right = avgBackground.Width - HorizontalPadding;
            avgLabel.Left = HorizontalPadding;

            maxBackground.Size =
                new Vector2(maxValueLabel.Width + maxLabel.Width + HorizontalSpacing + 2f * HorizontalPadding,
                    DefaultHeight);
            // Segments are chained left to right, each starting where the previous one ends.
            maxBackground.Position = avgBackground.Position + new Vector2(avgBackground.Width, 0);
            maxValueLabel.CenterY = maxBackground.Height * 0.5f;
            maxLabel.Bottom = maxValueLabel.Bottom - maxLabel.FontSize * 0.0625f;
            maxValueLabel.Right = maxBackground.Width - HorizontalPadding;
            maxLabel.Left = HorizontalPadding;
        }
    }
}
