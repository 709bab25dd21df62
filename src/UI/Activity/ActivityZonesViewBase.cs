/*
 * Shows power and heart-rate zone charts as pages of a rounded page view. Subclasses fix the
 * height and choose the chart type through CreateZonesChartView. AddZoneValues creates one chart
 * for each non-null time list and adds it as a page. When neither list is given it shows a message
 * asking for a heart-rate monitor, and it hides the arrows whenever fewer than two pages exist.
 */
#nullable enable

using PeldaRia.UI;
using PeldaRia.UI.PageView;
using Sydenor.Backend;
using Sydenor.UI.Activity.Zones;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityZonesViewBase : UIView
    {
        private const string prevButtonIcon = "Images/Icons/arrow-left";
        private const string nextButtonIcon = "Images/Icons/arrow-right";
        /// <summary>
        /// The width is fixed at 447 for desktop and mobile alike; subclasses vary only the height.
        /// </summary>
        private const int width = 447;

        private UIPageView pageView = null!;

        protected abstract int ViewHeight { get; }

        private ZonesChartViewBase? powerZones;
        private ZonesChartViewBase? heartRateZones;

        private UILabel connectHRMonitorLabel = null!;

        public UIButton PrevButton { get; private set; } = null!;
        public UIButton NextButton { get; private set; } = null!;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(width, ViewHeight);

            pageView = UIRect.Create<UIPageView>(transform);
            pageView.SetCornerRadius(16);
            pageView.BackgroundColor = Colors.DarkGray;
            pageView.MaskChildren = true;

            PrevButton = UIRect.Create<UIButton>(pageView.transform);
            PrevButton.AddComponent<MouseOverPointer>();
            PrevButton.Size = new Vector2(24, 48);
            PrevButton.CornerRadius = Vector4.one * 10;
            PrevButton.BackgroundColor = Colors.Clear;
            PrevButton.Image.Size = PrevButton.Size;
            PrevButton.Image.Sprite = Resources.Load<Sprite>(prevButtonIcon);
            PrevButton.Image.Color = Colors.White25;
            // Both arrows call NextPage, which flips between the first page and the one before the
            // current page, so with two pages either arrow acts as a toggle.
            PrevButton.OnClick.AddListener(NextPage);

            NextButton = UIRect.Create<UIButton>(pageView.transform);
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.Size = new Vector2(24, 48);
            NextButton.CornerRadius = Vector4.one * 10;
            NextButton.BackgroundColor = Colors.Clear;
            // Sized from PrevButton, which has the same 24x48 size.
            NextButton.Image.Size = PrevButton.Size;
            NextButton.Image.Sprite = Resources.Load<Sprite>(nextButtonIcon);
            NextButton.Image.Color = Colors.White25;
            NextButton.OnClick.AddListener(NextPage);

            connectHRMonitorLabel = LabelFactory.Create(transform, I18n.Other.Get("activityDetailConnectHRMonitorLabel"), 19, FontTypeFace.Proportional);
            connectHRMonitorLabel.Alignment = TextAnchor.MiddleCenter;
            connectHRMonitorLabel.Color = Colors.White;
        }

        protected abstract ZonesChartViewBase CreateZonesChartView();

        /// <summary>
        /// On page 0 it moves forward; on any other page it moves back. With pages [power, heart
        /// rate], repeated clicks go 0, 1, 0.
        /// </summary>
        public void NextPage()
        {
            if (pageView.CurrentPage == 0)
            {
                pageView.ShowNextPage();
            }
            else
            {
                pageView.ShowPreviousPage();
            }
        }

        /// <summary>
        /// A chart is built only when its time list is non-null, and the matching percent list is
        /// passed through as given. Calling this again appends more pages, and the fields keep only
        /// the newest charts.
        /// </summary>
        public void AddZoneValues(List<double>? powerZonesTime, List<double>? powerZonesPercent, List<double>? hrZonesTime = null, List<double>? hrZonesPercent = null)
        {
            if (powerZonesTime != null)
            {
                powerZones = CreateZonesChartView();
                powerZones.SetZones(SydenorAttribute.Power, powerZonesTime, powerZonesPercent);
                pageView.AddPage(powerZones);
            }

            if (hrZonesTime != null)
            {
                heartRateZones = CreateZonesChartView();
                heartRateZones.SetZones(SydenorAttribute.HeartRate, hrZonesTime, hrZonesPercent);
                pageView.AddPage(heartRateZones);
            }

            // The message shows only when both time lists are null; for example, power data alone
            // hides it.
            connectHRMonitorLabel.Active = powerZonesTime == null && hrZonesTime == null;

            // With a single page there is nothing to switch to, so both arrows are hidden.
            PrevButton.Hidden = NextButton.Hidden = pageView.PageCount < 2;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The page view fills the card, and each chart takes its height from it.
            pageView.Size = Size;

            PrevButton.Layout(0, 0.5f, 0, 0.5f, 16, 0, 0, 0);
            NextButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 16, 0);

            connectHRMonitorLabel.Size = Size;
            connectHRMonitorLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }
    }
}
