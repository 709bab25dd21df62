/*
 * Draws one column of a time-in-zone chart: a percentage label, a time label, then a rounded bar
 * in the zone colour with the zone name inside it. The bar's height scales with the percentage. A
 * VerticalLayoutGroup stacks the children. Set fills the labels, colours and sizes the bar, and
 * then runs LayoutChildren at once, so the column height and the name position are updated when
 * Set returns.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.Zones
{
    public class ZoneValueColumn : UIView
    {
        private const int minBarHeight = 30;
        private const int maxBarHeight = 70;
        private const int barCornerRadius = 6;

        private UILabel percentInZoneLabel;
        private UILabel timeInZoneLabel;
        private UILabel zoneNameLabel;
        private UIView bar;

        private VerticalLayoutGroup layout;


        public ZoneValueColumn()
        {
        }


        protected override void Initialize()
        {
            base.Initialize();

            layout = AddComponent<VerticalLayoutGroup>();
            layout.spacing = 3;
            layout.childForceExpandHeight = false;
            // The group does not control child heights, so the bar keeps the Height that Set gives
            // it.
            layout.childControlHeight = false;

            percentInZoneLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            percentInZoneLabel.Color = Colors.White;

            timeInZoneLabel = LabelFactory.Create(transform, 12, Fonts.WorkSansBlack);
            timeInZoneLabel.Color = Colors.White;

            bar = UIRect.Create<UIView>(transform);
            bar.SetCornerRadius(barCornerRadius);
            bar.MaskChildren = true;

            zoneNameLabel = LabelFactory.Create(bar.transform, 16, Fonts.WorkSansBlack);
            zoneNameLabel.Color = Colors.Black;
        }


        public void Set(
            double percentInZone,
            double timeInZone,
            string zoneName,
            Color zoneColor,
            double min,
            double max
        )
        {
            // One decimal place, so 12.345 is shown as 12.3%.
            percentInZoneLabel.Text = percentInZone.ToString("0.0") + "%";
            percentInZoneLabel.TrimSize();

            timeInZoneLabel.Text = TimeFormatter.Format(timeInZone, TimeFormat.Style1);
            timeInZoneLabel.TrimSize();

            bar.BackgroundColor = zoneColor;
            // A percentage equal to max gives a 70-unit bar, and one equal to min gives 30.
            bar.Height = (float)GetBarHeight(percentInZone, min, max);

            zoneNameLabel.Text = zoneName;

            // Called directly rather than flagging a later layout, so Height is up to date when
            // Set returns.
            LayoutChildren();
        }


        /// <summary>
        /// Maps value linearly from [min, max] onto [30, 70]; for min 0, max 50 and value 25 this
        /// gives 50. Equal min and max gives the minimum height, and values outside the range fall outside
        /// the bar limits.
        /// </summary>
        private double GetBarHeight(double value, double min, double max)
        {
            double range = max - min;
            double normalizedValue = range == 0 ? 0 : (value - min) / range;
            return (maxBarHeight - minBarHeight) * normalizedValue + minBarHeight;
        }


        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Adds the bar's corner radius to the stacked heights: labels 20 and 15 high with a
            // 50-unit bar give 20 + 15 + 50 + 6 = 91.
            Height = percentInZoneLabel.Height + timeInZoneLabel.Height + bar.Height + barCornerRadius;

            // The name label spans the full column width at a fixed height of 22.
            zoneNameLabel.Size = new Vector2(Width, 22);
            zoneNameLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, barCornerRadius);
        }
    }
}
