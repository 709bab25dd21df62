/*
 * Builds a fixed-width yellow card that summarises one recorded activity: its date and time,
 * difficulty, TSS and IF badges, a row of averages (heart rate, cadence, power, speed), total and
 * moving durations, and distance, climb, maximum altitude and work. Initialize creates every child
 * once with fixed sizes and fonts. The public Set fills all the texts through a private Set that
 * handles the shared fields, then calls LayoutChildren to place each child at hard-coded pixel
 * offsets. Subclasses supply only the card height, and may add their own children on top of this
 * layout.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityInfoViewBase : UIView
    {
        /// <summary>
        /// Card width in pixels, shared by every subclass; only the height differs between them.
        /// </summary>
        private const int width = 447;

        /// <summary>
        /// Size of the large activity icon at the top left of the card.
        /// </summary>
        private const int iconWidh = 98;
        private const int iconHeight = 63;
        private const string iconPath = "Images/Icons/bigicon-activity";
        private const string iconRider = "Images/Icons/icon-racer";
        private const string iconRunner = "Images/Icons/icon-runner_ad";
        private const string iconDistance = "Images/Icons/icon-dist";
        private const string iconMaxAltitude = "Images/Icons/icon-slope-max";
        private const string iconClimb = "Images/Icons/icon-slope-gain";
        private const string iconWork = "Images/Icons/icon-work";

        private UIImage activityImage;
        private UILabel dateLabel;
        private UILabel timeLabel;

        private UIView difficultyBackground;
        private UILabel difficultyLabel;
        private UILabel difficultyValueLabel;
        private UIView tssBackground;
        private UILabel tssLabel;
        private UILabel tssValueLabel;
        private UIView ifBackground;
        private UILabel ifLabel;
        private UILabel ifValueLabel;
        /// <summary>
        /// Its image gets a sprite only in the public Set, so until Set runs the icon beside the
        /// metrics heading is empty.
        /// </summary>
        private UIImageLabel metricsLabel;
        private UILabel heartRateLabel;
        private UILabel heartRateUnitsLabel;
        private UILabel cadenceUnitsLabel;
        private UILabel cadenceLabel;
        private UILabel powerLabel;
        private UILabel powerUnitsLabel;
        private UILabel speedLabel;
        private UILabel speedUnitsLabel;
        private DurationView totalDuration;
        private DurationView movingDuration;
        private UIImageLabel distanceLabel;
        private UIImageLabel climbLabel;
        private UIImageLabel maxAltitudeLabel;
        private UIImageLabel workLabel;

        /// <summary>
        /// Read inside Initialize, before a subclass's own Initialize code runs, so it must not
        /// depend on fields the subclass sets there; both subclasses return constants.
        /// </summary>
        protected abstract int ViewHeight { get; }

        /// <summary>
        /// Creates every child once and gives it a fixed size, font and colour; value texts stay
        /// empty until Set, and positions are assigned in LayoutChildren.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(width, ViewHeight);
            SetCornerRadius(16);
            BackgroundColor = Colors.Yellow;

            activityImage = UIRect.Create<UIImage>(transform);
            activityImage.name = "activityImage";
            activityImage.Size = new Vector2(iconWidh, iconHeight);
            activityImage.Sprite = Resources.Load<Sprite>(iconPath);
            // The shared activity icon is tinted half-transparent black on the yellow card.
            activityImage.Color = Colors.Black50;

            dateLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            dateLabel.name = "dateLabel";
            dateLabel.Color = Colors.Black;
            dateLabel.Alignment = TextAnchor.UpperLeft;
            dateLabel.Size = new Vector2(258, 32);

            timeLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            timeLabel.name = "timeLabel";
            timeLabel.Color = Colors.Black;
            timeLabel.Alignment = TextAnchor.UpperLeft;
            timeLabel.Size = new Vector2(70, 22);

            difficultyBackground = UIRect.Create<UIView>(transform);
            difficultyBackground.name = "difficultyBackground";
            difficultyBackground.Size = new Vector2(44, 44);
            difficultyBackground.SetCornerRadius(22);
            difficultyBackground.BackgroundColor = Colors.Black;
            
            // Parented to the black circle and given the circle's 44x44 size, so the value is
            // drawn inside the badge rather than on the card.
            difficultyValueLabel = LabelFactory.Create(difficultyBackground.transform, 21, Fonts.WorkSansBlack);
            difficultyValueLabel.name = "difficultyValueLabel";
            difficultyValueLabel.Color = Colors.White;
            difficultyValueLabel.Size = difficultyBackground.Size;

            difficultyLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            difficultyLabel.name = "difficultyLabel";
            difficultyLabel.Color = Colors.Black;
            difficultyLabel.Alignment = TextAnchor.UpperLeft;
            // Caption texts never change, so they are localised once here rather than in Set.
            difficultyLabel.Text = I18n.Other.Get("activityDetailDifficultyLabel");
            difficultyLabel.Size = new Vector2(100, 25);

            tssBackground = UIRect.Create<UIView>(transform);
            tssBackground.name = "tssBackground";
            tssBackground.Size = new Vector2(44, 44);
            tssBackground.SetCornerRadius(22);
            tssBackground.BackgroundColor = Colors.Black;
            
            tssValueLabel = LabelFactory.Create(tssBackground.transform, 16, Fonts.WorkSansBlack);
            tssValueLabel.name = "tssValueLabel";
            tssValueLabel.Color = Colors.White;
            tssValueLabel.Size = tssBackground.Size;

            tssLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            tssLabel.name = "tssLabel";
            tssLabel.Color = Colors.Black;
            tssLabel.Alignment = TextAnchor.UpperLeft;
            tssLabel.Text = I18n.Other.Get("activityDetailTSSLabel");
            tssLabel.Size = new Vector2(40, 25);

            ifBackground = UIRect.Create<UIView>(transform);
            ifBackground.name = "tssBackground";
            ifBackground.Size = new Vector2(44, 44);
            ifBackground.SetCornerRadius(22);
            ifBackground.BackgroundColor = Colors.Black;

            ifValueLabel = LabelFactory.Create(ifBackground.transform, 16, Fonts.WorkSansBlack);
            ifValueLabel.name = "ifValueLabel";
            ifValueLabel.Color = Colors.White;
            ifValueLabel.Size = ifBackground.Size;

            ifLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            ifLabel.name = "ifLabel";
            ifLabel.Color = Colors.Black;
            ifLabel.Alignment = TextAnchor.UpperLeft;
            ifLabel.Text = I18n.Other.Get("activityDetailIFLabel");
            ifLabel.Size = new Vector2(20, 25);

            metricsLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            metricsLabel.name = "metricsLabel";
            metricsLabel.Image.Size = new Vector2(15,15);
            metricsLabel.Image.Color = Colors.Black;
            metricsLabel.Label.Color = Colors.Black;  
            metricsLabel.Label.Text = I18n.Other.Get("activityDetailYourMetricsLabel");
            // The inner label is trimmed to its text first, so that the composite's own TrimSize
            // wraps the already shrunk label and icon.
            metricsLabel.Label.TrimSize();
            metricsLabel.TrimSize();

            // Each average is a pair: a 36 pt value label 43 px tall, and a 16 pt units label that
            // LayoutChildren places 38 px below it.
            heartRateLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            heartRateLabel.name = "heartRateLabel";
            heartRateLabel.Color = Colors.Black;
            heartRateLabel.Alignment = TextAnchor.UpperLeft;
            heartRateLabel.Size = new Vector2(80, 43);
            
            heartRateUnitsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            heartRateUnitsLabel.name = "heartRateUnitsLabel";
            heartRateUnitsLabel.Color = Colors.Black;
            heartRateUnitsLabel.Alignment = TextAnchor.UpperLeft;
            heartRateUnitsLabel.Size = new Vector2(40, 22);
            
            cadenceLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            cadenceLabel.name = "cadenceLabel";
            cadenceLabel.Color = Colors.Black;
            cadenceLabel.Alignment = TextAnchor.UpperLeft;
            cadenceLabel.Size = new Vector2(80, 43);
            
            cadenceUnitsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            cadenceUnitsLabel.name = "cadenceUnitsLabel";
            cadenceUnitsLabel.Color = Colors.Black;
            cadenceUnitsLabel.Alignment = TextAnchor.UpperLeft;
            cadenceUnitsLabel.Size = new Vector2(40, 22);

            powerLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            powerLabel.name = "powerLabel";
            powerLabel.Color = Colors.Black;
            powerLabel.Alignment = TextAnchor.UpperLeft;
            powerLabel.Size = new Vector2(80, 43);

            powerUnitsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            powerUnitsLabel.name = "powerUnitsLabel";
            powerUnitsLabel.Color = Colors.Black;
            powerUnitsLabel.Alignment = TextAnchor.UpperLeft;
            // Narrower than the other units labels, at 18 px against 40 or 50.
            powerUnitsLabel.Size = new Vector2(18, 22);

            speedLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            speedLabel.name = "speedLabel";
            speedLabel.Color = Colors.Black;
            speedLabel.Alignment = TextAnchor.UpperLeft;
            speedLabel.Size = new Vector2(90, 43);
            
            speedUnitsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            speedUnitsLabel.name = "speedUnitsLabel";
            speedUnitsLabel.Color = Colors.Black;
            speedUnitsLabel.Alignment = TextAnchor.UpperLeft;
            speedUnitsLabel.Size = new Vector2(50, 22);

            // The two duration blocks differ only in their localised title; Set passes each one
            // its own time value.
            totalDuration = UIRect.Create<DurationView>(transform);
            totalDuration.name = "totalDuration";
            totalDuration.Title = I18n.Other.Get("activityDetailTotalLabel");

            movingDuration = UIRect.Create<DurationView>(transform);
            movingDuration.name = "movingDuration";
            movingDuration.Title = I18n.Other.Get("activityDetailMovingLabel");
            
            distanceLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            distanceLabel.name = "distanceLabel";
            distanceLabel.Size = new Vector2(90, 22);
            distanceLabel.Image.Sprite = Resources.Load<Sprite>(iconDistance);
            // Icons are drawn at half their native size, so a 32x32 sprite appears 16x16 beside
            // the 70 px text.
            distanceLabel.Image.Size = distanceLabel.Image.NativeSize / 2;
            distanceLabel.Image.Color = Colors.Black;
            distanceLabel.Label.Color = Colors.Black;
            distanceLabel.Label.Size = new Vector2(70, 22);
            distanceLabel.Label.Alignment = TextAnchor.UpperLeft;

            maxAltitudeLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            maxAltitudeLabel.name = "maxAltitudeLabel";
            maxAltitudeLabel.Size = new Vector2(90, 22);
            maxAltitudeLabel.Image.Sprite = Resources.Load<Sprite>(iconMaxAltitude);
            maxAltitudeLabel.Image.Size = maxAltitudeLabel.Image.NativeSize / 2;
            maxAltitudeLabel.Image.Color = Colors.Black;
            maxAltitudeLabel.Label.Color = Colors.Black;
            maxAltitudeLabel.Label.Size = new Vector2(70, 22);
            maxAltitudeLabel.Label.Alignment = TextAnchor.UpperLeft;

            climbLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            climbLabel.name = "climbLabel";
            climbLabel.Size = new Vector2(90, 22);
            climbLabel.Image.Sprite = Resources.Load<Sprite>(iconClimb);
            climbLabel.Image.Size = climbLabel.Image.NativeSize / 2;
            climbLabel.Image.Color = Colors.Black;
            climbLabel.Label.Color = Colors.Black;
            climbLabel.Label.Size = new Vector2(70, 22);
            climbLabel.Label.Alignment = TextAnchor.UpperLeft;

            workLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            workLabel.name = "workLabel";
            workLabel.Size = new Vector2(90, 22);
            workLabel.Image.Sprite = Resources.Load<Sprite>(iconWork);
            workLabel.Image.Size = workLabel.Image.NativeSize / 2;
            workLabel.Image.Color = Colors.Black;
            workLabel.Label.Color = Colors.Black;
            workLabel.Label.Size = new Vector2(70, 22);
            workLabel.Label.Alignment = TextAnchor.UpperLeft;
        }

        /// <summary>
        /// Fills the fields that take no cadence, speed, power, TSS or IF values; it is called only
        /// from the public Set, which fills the rest and lays out afterwards.
        /// </summary>
        private void Set(DateTime date, double difficulty, double avgHeartRate, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            dateLabel.Text = date.ToShortDateString();
            timeLabel.Text = date.ToShortTimeString();
            // Uses the default number format, so a difficulty of 3 shows as "3" and 3.5 as "3.5".
            difficultyValueLabel.Text = difficulty.ToString();
            // Element 0 is used as the number and element 1 as the unit text.
            var avgHeartRateParts = Units.FormatHeartRateParts(avgHeartRate);
            heartRateLabel.Text = IsValid(avgHeartRate) ? avgHeartRateParts[0] : "-";
            // The units text is set even when the value is NaN, so a missing heart rate shows as
            // "-" next to its unit.
            heartRateUnitsLabel.Text = avgHeartRateParts[1].ToUpper();
            totalDuration.Set(totalTime);
            movingDuration.Set(movingTime);
            distanceLabel.Text = Units.FormatDistance(distance, unitSystem);
            // NaN altitude or work shows "-"; any other value, including zero, is formatted in the
            // chosen unit system.
            maxAltitudeLabel.Text = IsValid(maxAltitude) ? Units.FormatClimb(maxAltitude, unitSystem) : "-";
         
            climbLabel.Text = Units.FormatClimb(climb, unitSystem);       
            workLabel.Text = IsValid(work) ? Units.FormatEnergy(work) : "-";
        }

        /// <summary>
        /// Entry point for callers: sets the metrics icon, fills the shared fields, fills TSS, IF,
        /// cadence, speed and power, and then lays out again.
        /// </summary>
        public void Set(DateTime date, double difficulty, double tss, double intensity, double avgHeartRate, double avgCadence, double avgPower, double avgSpeed, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            // The rider icon is assigned on every call, as this overload is the only one that sets
            // it.
            metricsLabel.Image.Sprite = Resources.Load<Sprite>(iconRider);
            
            Set(date, difficulty, avgHeartRate, unitSystem, totalTime, movingTime, distance, maxAltitude, climb, work);
            
            // One decimal place: a TSS of 85.26 shows as "85.3", and NaN shows as "-".
            tssValueLabel.Text = IsValid(tss) ? tss.ToString("0.0") : "-";
            // Two decimal places: an IF of 0.876 shows as "0.88".
            ifValueLabel.Text = IsValid(intensity) ? intensity.ToString("0.00") : "-";
            var cadenceParts = Units.FormatCadenceParts(avgCadence);
            cadenceLabel.Text = IsValid(avgCadence) ? cadenceParts[0] : "-";
            cadenceUnitsLabel.Text = cadenceParts[1].ToUpper();
            
            // Speed is the only average formatted with the unit system; cadence and power parts
            // take just the value.
            var speedParts = Units.FormatSpeedParts(avgSpeed, unitSystem);
            speedLabel.Text = IsValid(avgSpeed) ? speedParts[0] : "-";
            speedUnitsLabel.Text = speedParts[1].ToUpper();

            var powerParts = Units.FormatPowerParts(avgPower);
            powerLabel.Text = IsValid(avgPower) ? powerParts[0] : "-";
            powerUnitsLabel.Text = powerParts[1].ToUpper();
        
            // Layout runs again after the texts change, because the speed column's position
            // depends on whether the power label is active.
            LayoutChildren();
        }

        /// <summary>
        /// Places every child at fixed pixel offsets in the last four arguments; the 0.5 anchors
        /// are used only for value labels inside their 44 px circles.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            activityImage.Layout(0,0,0,0, 30,30,0,0);
            dateLabel.Layout(0,0,0,0, 167, 42, 0,0);
            timeLabel.Layout(0,0,0,0, 169, 78,0,0);
            
            // Each badge circle must be laid out before its caption copies the circle's CenterY;
            // in the reverse order the caption would align to the circle's old position.
            difficultyBackground.Layout(0, 0, 0, 0, 25, 123, 0, 0);
            difficultyValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            difficultyLabel.Layout(0,0,0,0, 84,0,0,0);
            difficultyLabel.CenterY = difficultyBackground.CenterY;

            // Badge circles sit at x 25, 202 and 346, and each caption starts 59 px to the right
            // of its circle: 25+59=84, 202+59=261 and 346+59=405.
            tssBackground.Layout(0, 0, 0, 0, 202, 123, 0, 0);
            tssValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            tssLabel.Layout(0,0,0,0, 261,0,0,0);
            tssLabel.CenterY = tssBackground.CenterY;

            ifBackground.Layout(0, 0, 0, 0, 346, 123, 0, 0);
            ifValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            ifLabel.Layout(0,0,0,0, 405,0,0,0);
            ifLabel.CenterY = ifBackground.CenterY;

            // The metrics heading sits at y 190, the values at y 221 and the units at y 259, which
            // is 221+38.
            metricsLabel.Layout(0,0,0,0,25,190,0,0);
            heartRateLabel.Layout(0,0,0,0, 25,221,0,0);
            heartRateUnitsLabel.Layout(0,0,0,0,25 + 1,221 + 38,0,0);
            // Average columns start at x 25, 111 and 197, 86 px apart; some units labels are moved
            // by 1 or 2 px from their value's x.
            cadenceLabel.Layout(0,0,0,0,111,221,0,0);
            cadenceUnitsLabel.Layout(0,0,0,0,111 ,259,0,0);
            powerLabel.Layout(0,0,0,0, 197,221,0,0);
            powerUnitsLabel.Layout(0,0,0,0, 197 - 2,259,0,0);
            // When the power label is active, speed takes a fourth column at 197+104=301;
            // otherwise it moves into power's column at 197, and both labels share that slot.
            if (powerLabel.Active)
            {
                speedLabel.Layout(0,0,0,0, 197 + 104,221,0,0);
                speedUnitsLabel.Layout(0,0,0,0,197 + 104 - 1,221 + 38,0,0);    
            }
            else
            {
                speedLabel.Layout(0,0,0,0, 197 ,221,0,0);
                speedUnitsLabel.Layout(0,0,0,0,197,221 + 38,0,0);    
            }
            
            // Two duration blocks at y 294, one starting at the left margin and one near the
            // card's middle at x 236.
            totalDuration.Layout(0,0,0,0, 25 , 294, 0, 0);
            movingDuration.Layout(0,0,0,0, 236, 294, 0, 0);
            
            // The bottom row at y 345 holds four icon labels at x 25, 128, 237 and 344, each 90 px
            // wide.
            distanceLabel.Layout(0,0,0,0,25,345,0,0);
            maxAltitudeLabel.Layout(0,0,0,0,128,345,0,0);
            climbLabel.Layout(0,0,0,0,237,345,0,0);
            workLabel.Layout(0,0,0,0,344,345,0,0);
        }

        /// <summary>
        /// Only NaN counts as missing; zero, negative values and infinities all pass and are
        /// formatted.
        /// </summary>
        private bool IsValid(double value)
        {
            return !double.IsNaN(value);
        }
    }
}
