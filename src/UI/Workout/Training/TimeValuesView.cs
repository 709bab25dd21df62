/*
 * Shows elapsed and remaining workout time as two right-aligned rows. The controller checks the
 * rider every frame but sends a time to the view only when its whole-second part changes. The view
 * creates a row per time type on first use, formats the time and stacks the rows upward, with
 * remaining at the bottom.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{

    public class TimeValuesViewController : ViewController
    {
        public enum TimeType
        {
            Actual = 0,
            Remaining = 1,
        }

        public WorkoutRider SydenorRider { get; set; }

        private TimeValuesView view;

        /// <summary>
        /// Starting at the int extremes means the first frame with a rider sees a change for any
        /// ordinary times and sends both.
        /// </summary>
        private int lastActual = Int32.MinValue;
        private int lastRemaining = Int32.MaxValue;
        private int newActual;
        private int newRemaining;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<TimeValuesView>();
        }

        private void Update()
        {
            if (SydenorRider == null)
            {
                return;
            }
            
            double actualTime = SydenorRider.TrainingTime;
            // Remaining is the workout's duration minus WorkoutTime, while elapsed uses
            // TrainingTime, a different property.
            double remainingTime = SydenorRider.Workout.Duration - SydenorRider.WorkoutTime;

            // Truncation makes each check fire once per whole second: 59.7 and 59.9 both give 59,
            // so the next update comes at 60.0. The view still receives the unrounded double.
            newActual = (int)actualTime;
            newRemaining = (int) remainingTime;

            if (newActual != lastActual)
            {
                UpdateValue(TimeType.Actual, actualTime);
                lastActual = newActual;
            }

            if (newRemaining != lastRemaining)
            {
                UpdateValue(TimeType.Remaining, remainingTime);
                lastRemaining = newRemaining;
            }
        }

        private void UpdateValue(TimeType timeType, double time)
        {
            // A NaN time is dropped here, and the row keeps its previous text.
            if (!double.IsNaN(time))
            {
                view.UpdateValue(timeType, time);
            }
        }
    }

    public class TimeValuesView : UIRect
    {
        private const float VerticalSpacing = 8f;

        public TimeValuesViewController Controller { get; private set; }

        private Dictionary<TimeValuesViewController.TimeType, TimeValueView> valueViews =
            new Dictionary<TimeValuesViewController.TimeType, TimeValueView>();

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<TimeValuesViewController>();
        }

        private TimeValueView GetOrCreateValueView(TimeValuesViewController.TimeType timeType)
        {
            if (valueViews.ContainsKey(timeType))
            {
                return valueViews[timeType];
            }

            var valueView = Create<TimeValueView>(transform);
            valueView.SetTimeType(timeType);
            valueViews.Add(timeType, valueView);
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();

            return valueView;
        }

        public void UpdateValue(TimeValuesViewController.TimeType timeType, double value)
        {
            if (!ShowTimeTypeValue(timeType))
            {
                return;
            }

            TimeValueView valueView = GetOrCreateValueView(timeType);
            if (valueView == null)
            {
                return;
            }

            valueView.UpdateValue(TimeFormatter.Format(value, TimeFormat.Style1));
        }

        private bool ShowTimeTypeValue(TimeValuesViewController.TimeType timeType)
        {
            if (timeType == TimeValuesViewController.TimeType.Actual || timeType == TimeValuesViewController.TimeType.Remaining)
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

            // The remaining row sits at the bottom with its right edge on the container's right
            // edge. The elapsed row goes 8 above it, or at the bottom if no remaining row exists
            // yet.
            var bottom = Height;

            float PositionView(TimeValueView v)
            {
                v.Right = Width;
                v.Bottom = bottom;
                return v.Top - VerticalSpacing;
            }

            TimeValueView valueView;

            if (valueViews.TryGetValue(TimeValuesViewController.TimeType.Remaining, out valueView))
            {
                bottom = PositionView(valueView);
            }

            if (valueViews.TryGetValue(TimeValuesViewController.TimeType.Actual, out valueView))
            {
                PositionView(valueView);
            }
        }
    }
}
