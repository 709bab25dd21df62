/*
 * Draws one zone chart: a titled icon above a bottom-aligned row of columns placed by a
 * HorizontalLayoutGroup. SetZones sets the title for power or heart rate and creates one
 * ZoneValueColumn per percent entry. Each column also gets the list's minimum and maximum so the
 * bars can be scaled against one another. LayoutChildren fixes the width at 447 and takes the
 * height from the parent. Subclasses only position the title.
 */
#nullable enable
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Backend;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.Zones
{
    public class ZonesChartViewBase : UIView
    {
        private const int ChartSpacing = 3;
        private const int ChartHeight = 120;
        private const string PowerIcon = "Images/Icons/icon-power";
        private const string HeartRateIcon = "Images/Icons/icon-heart";

        protected UIImageLabel title = null!;
        private UIRect chart = null!;
        private HorizontalLayoutGroup barChartLayout = null!;

        protected override void Initialize()
        {
            base.Initialize();

            chart = UIRect.Create<UIRect>(transform);
            barChartLayout = chart.AddComponent<HorizontalLayoutGroup>();
            barChartLayout.spacing = ChartSpacing;
            // Lower-left alignment without height control keeps each column's own height, so the
            // bars rise from a shared baseline.
            barChartLayout.childAlignment = TextAnchor.LowerLeft;
            barChartLayout.childForceExpandHeight = false;
            barChartLayout.childControlHeight = false;

            title = ImageLabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            title.Image.Size = new Vector2(22, 22);
            title.Label.Color = Colors.White;
        }

        public void SetZones(SydenorAttribute zoneType, List<double> timeInZones, List<double> percentInZones)
        {
            SetTitle(zoneType);
            // Min and Max throw on an empty list, so at least one percent value is required.
            var minPercent = percentInZones.Min();
            var maxPercent = percentInZones.Max();

            // The loop is driven by the percent count and reads timeInZones by the same index, so
            // the time list must be at least as long. Colours wrap by modulo: with five zone
            // colours, the sixth zone (i = 5) reuses colour 0.
            for(int i = 0; i < percentInZones.Count; ++i)
            {
                UIRect.Create<ZoneValueColumn>(chart.transform).Set(percentInZones[i], timeInZones[i], string.Format("Z{0}", i + 1), Colors.ZoneColors[i % Colors.ZoneColors.Length], minPercent, maxPercent);
            }
        }

        /// <summary>
        /// Throws for any attribute other than Power and HeartRate.
        /// </summary>
        private void SetTitle(SydenorAttribute zoneType)
        {
            if (zoneType == SydenorAttribute.Power)
            {
                title.Image.Sprite = Resources.Load<Sprite>(PowerIcon);
                title.Image.Color = Colors.Yellow;
                title.Label.Text = I18n.Other.Get("activityDetailPowerZonesLabel");
            }
            else if (zoneType == SydenorAttribute.HeartRate)
            {
                title.Image.Sprite = Resources.Load<Sprite>(HeartRateIcon);
                title.Image.Color = Colors.Pink;
                title.Label.Text = I18n.Other.Get("activityDetailHeartRateZonesLabel");
            }
            else
            {
                throw new NotImplementedException($"Invalid zone type {zoneType}");
            }

            // Laying out again lets TrimSize refit the title to its new text.
            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Set Width for our case first, so we can call TrimSize...
            Width = 447;

            title.TrimSize();

            // The size is already set by the parent, so use it for the height..
            Height = ParentSize.y;

            chart.Width = Width;

            chart.Height = ChartHeight;
            // The chart is 120 high and anchored to the bottom centre, leaving the space above for
            // the title.
            chart.Layout(0.5f, 1, 0.5f, 1);
        }
    }
}
