/*
 * Shows up to three large live readings, power, heart rate and cadence, side by side. The
 * controller polls the rider at most about once per second and passes each value the rider reports
 * as available to the view. The view creates one child per attribute on first use, formats the
 * number into value and unit text, and arranges the children. Because children appear only after
 * their first available value, the row holds one, two or three views, and LayoutChildren picks an
 * arrangement by that count around the power view.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Extensions;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
    public class MainTrainingValuesViewController : ViewController
    {
        private static readonly TimeSpan updateInterval = TimeSpan.FromSeconds(1.0);
        public Sydenor.Backend.Training.Riders.SydenorRider SydenorRider { get; set; }

        private TimeSpan lastUpdate;
        private MainTrainingValuesView view;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<MainTrainingValuesView>();
        }

        private void Update()
        {
            if (SydenorRider == null)
            {
                return;
            }

            // Frames return here until a second has passed since lastUpdate, so the three lookups
            // and label writes happen about once per second rather than every frame.
            if (Clock.SecondsSince(lastUpdate) < updateInterval.TotalSeconds)
            {
                return;
            }

            UpdateValue(UiSydenorAttribute.Power);
            UpdateValue(UiSydenorAttribute.Cadence);
            UpdateValue(UiSydenorAttribute.HeartRate);

            lastUpdate = Clock.Now;
        }

        private void UpdateValue(UiSydenorAttribute attribute)
        {
            // When valueAvailable is false the view keeps its old text. A value that is available
            // but NaN still reaches the view, which shows it as N/A.
            var value = SydenorRider.GetCurrentValue(attribute, out var valueAvailable);
            if (valueAvailable)
            {
                view.UpdateValue(attribute, value);
            }
        }
    }

    public class MainTrainingValuesView : UIRect
    {
        private const int ViewHeight = 112;
        public MainTrainingValuesViewController Controller { get; private set; }
        public Action ValueViewAddedAction { get; set; }
        /// <summary>
        /// Keyed by attribute, so each attribute gets at most one child. The count drives both the
        /// layout choice and the TrimSize width.
        /// </summary>
        private Dictionary<UiSydenorAttribute, MainValueView> valueViews = new();

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<MainTrainingValuesViewController>();
        }

        private MainValueView GetOrCreateValueView(UiSydenorAttribute attribute)
        {
            if (valueViews.ContainsKey(attribute))
            {
                return valueViews[attribute];
            }

            var valueView = Create<MainValueView>(transform);
            valueView.SetAttribute(attribute);
            valueViews.Add(attribute, valueView);
            // The whole row is laid out at once rather than only marked dirty, and the new child
            // is laid out too, so a ValueViewAddedAction listener sees the row already arranged
            // with the new child.
            LayoutChildren();
            valueView.LayoutChildrenIfNeeded();
            ValueViewAddedAction?.Invoke();

            return valueView;
        }

        public void UpdateValue(UiSydenorAttribute attribute, double value)
        {
            // Only power, cadence and heart rate pass this filter, so other attributes are never
            // created here. The count-3 layout branch needs the heart-rate and cadence views
            // that this filter produces.
            if (!ShowAttributeValue(attribute))
            {
                return;
            }

            MainValueView valueView = GetOrCreateValueView(attribute);
            if (valueView == null)
            {
                return;
            }

            // FormatValue returns an empty array for attributes outside its switch, which the
            // check below catches. Otherwise parts holds the value text and then the unit.
            var parts = FormatValue(attribute, value);
            if (parts.Length == 0)
            {
                return;
            }

            var val = parts[0];
            var unit = parts[1];
            // Formatting still runs for NaN so the unit text is kept; only the number is replaced.
            if (double.IsNaN(value))
            {
                val = "N/A";                
            }
            valueView.UpdateValue(val, unit.ToUpper());
        }

        private bool ShowAttributeValue(UiSydenorAttribute attribute)
        {
            if (attribute == UiSydenorAttribute.HeartRate || attribute == UiSydenorAttribute.Cadence || attribute == UiSydenorAttribute.Power)
            {
                return true;
            }
            return false;
        }

        private string[] FormatValue(UiSydenorAttribute attribute, double value)
        {
            // Output is: format [value, unit]
            var parts = new string[0];

            switch (attribute)
            {
                case UiSydenorAttribute.Power:
                    parts = Units.FormatPowerParts(value);
                    break;
                case UiSydenorAttribute.HeartRate:
                    parts = Units.FormatHeartRateParts(value);
                    break;
                case UiSydenorAttribute.Cadence:
                    parts = Units.FormatCadenceParts(value);
                    break;
            }

            return parts;
        }

        public void TrimSize()
        {
            // Each child takes one fixed 144-wide column, so three readings give 432 × 112. Layout
            // is only flagged here, not run.
            Size = new Vector2(valueViews.Count * MainValueView.ViewWidth, ViewHeight);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (valueViews.Count == 0)
            {
                return;
            }

            // Every arrangement is placed around the power view, so nothing is laid out until
            // power has a value, even if heart rate or cadence already has a view.
            if (!valueViews.ContainsKey(UiSydenorAttribute.Power))
            {
                return;
            }

            MainValueView mainVal = valueViews[UiSydenorAttribute.Power];

            // With one child, the only way to get here is power alone; the heart-rate lookup below
            // then fails and only power is placed. With three children, power gets the larger 64
            // value size, and the three Layout calls differ only in their horizontal values: 0.5
            // for power, 0 for heart rate and 1 for cadence.
            if (valueViews.Count == 1 || valueViews.Count == 3)
            {
                // ValueHeight is set before TrimSize because its setter changes the font and lays
                // the view out at once, so TrimSize reads the new label height.
                mainVal.ValueHeight = 64f;
                mainVal.TrimSize();
                mainVal.Layout(0.5f, 1f, 0.5f, 1f, 0f, 0f, 0f, 0f);

                MainValueView leftVal;
                if (!valueViews.TryGetValue(UiSydenorAttribute.HeartRate, out leftVal))
                {
                    return;
                }
                leftVal.TrimSize();
                leftVal.Layout(0f, 1f, 0f, 1f, 0, 0, 0, 0);

                MainValueView rightVal = valueViews[UiSydenorAttribute.Cadence];
                rightVal.TrimSize();
                rightVal.Layout(1f, 1f, 1f, 1f, 0f, 0f, 0f, 0f);
            }
            else
            {
                // Here the count is 2 and power is present, so exactly one of heart rate and
                // cadence exists and only one block below runs. Power gets horizontal value 1 next
                // to heart rate at 0, or 0 next to cadence at 1, at the smaller 56 size.
                mainVal.ValueHeight = 56f;
                mainVal.TrimSize();

                MainValueView rightVal;
                if (valueViews.TryGetValue(UiSydenorAttribute.HeartRate, out rightVal))
                {
                    rightVal.TrimSize();
                    rightVal.Layout(0f, 1f, 0f, 1f, 0f, 0f, 0f, 0f);
                    mainVal.Layout(1f, 1f, 1f, 1f, 0f, 0f, 0f, 0f);
                }

                MainValueView leftVal;
                if (valueViews.TryGetValue(UiSydenorAttribute.Cadence, out leftVal))
                {
                    mainVal.Layout(0f, 1f, 0f, 1f, 0f, 0f, 0f, 0f);
                    leftVal.TrimSize();
                    leftVal.Layout(1f, 1f, 1f, 1f, 0f, 0f, 0f, 0f);
                }
            }
        }
    }

    public class MainValueView : UIRect
    {
        public const int ViewWidth = 144;

        private const string PowerIconPath = "Images/Workouts/Icons/icon-power";
        private const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        private const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";
        private const float IconSize = 26.5f;
        private const int IconSpacing = 8;

        private UILabel valueLabel;
        private UILabel unitLabel;
        private UIImage valueIcon;

        public float ValueHeight
        {
            set
            {
                valueSize = value;
                // The font size is the value truncated to int. The layout is run right away
                // instead of waiting for the next layout pass.
                this.valueLabel.FontSize = (int)value;
                NeedsLayoutChildren = true;
                LayoutChildrenIfNeeded();
            }
            get { return valueSize; }
        }

        /// <summary>
        /// Starts at 56, the same font size valueLabel is created with in Initialize.
        /// </summary>
        private float valueSize = 56;

        protected override void Initialize()
        {
            base.Initialize();

            valueLabel = LabelFactory.Create(transform, 56, Fonts.Workouts.Roboto700);
            valueLabel.name = "valueLabel";
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            valueLabel.Color = Colors.Workouts.White;
            CreateShadow(valueLabel);

            unitLabel = LabelFactory.Create(transform, 20, Fonts.Workouts.Roboto500);
            unitLabel.name = "unitLabel";
            unitLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            unitLabel.Color = Colors.Workouts.Light;
            CreateShadow(unitLabel);

            valueIcon = Create<UIImage>(transform);
            valueIcon.Size = new Vector2(MainValueView.IconSize, MainValueView.IconSize);
        }

        private void CreateShadow(UILabel label)
        {
            var shadow = label.AddComponent<Shadow>();
            shadow.effectColor = Colors.Workouts.Black;
            // Both labels get the same black shadow offset by (-1, -2).
            shadow.effectDistance = new Vector2(-1, -2);
        }

        public void SetAttribute(UiSydenorAttribute attribute)
        {
            // Attributes other than these three leave the icon without a sprite.
            switch (attribute)
            {
                case UiSydenorAttribute.Power:
                    valueIcon.Sprite = Resources.Load<Sprite>(PowerIconPath);
                    break;
                case UiSydenorAttribute.HeartRate:
                    valueIcon.Sprite = Resources.Load<Sprite>(HeartRateIconPath);
                    break;
                case UiSydenorAttribute.Cadence:
                    valueIcon.Sprite = Resources.Load<Sprite>(CadenceIconPath);
                    break;
            }
        }

        public void UpdateValue(string value, string unit)
        {
            valueLabel.Text = value;
            unitLabel.Text = unit;
        }

        public void TrimSize()
        {
            Width = ViewWidth;
            // Height stacks the icon, the gap and both labels. Once laid out at value size 64 this
            // is 26.5 + 8 + 64 + 24 = 122.5, and at 56 it is 114.5.
            Height = valueIcon.Height + MainValueView.IconSpacing + valueLabel.Height + unitLabel.Height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Both labels span the full 144 width, and the icon is centred on the same 72 midline.
            valueIcon.CenterX = ViewWidth / 2;
            valueLabel.Size = new Vector2(ViewWidth, valueSize);
            valueLabel.Top = valueIcon.Bottom + MainValueView.IconSpacing;
            unitLabel.Size = new Vector2(ViewWidth, 24);
            unitLabel.Top = valueLabel.Bottom;
        }
    }
}
