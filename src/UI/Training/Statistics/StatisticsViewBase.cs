/*
 * Base for the training statistics screen. It draws a translucent background texture and two grids
 * of StatisticView tiles: route tiles (distance, to finish, elevation, slope) and activity tiles
 * (power, TSS/IF, speed, energy, heart rate). Subclasses set the grid cell size through
 * SetGridLayout, which Initialize calls on both grids. They also create the two title labels with
 * CreateStatisticsTitle and implement SetSize for the compact mode. Each public Set method splits
 * raw values into number and unit strings with Utils.Units, swaps the number for "N/A" when the
 * value is NaN, and passes the result to its tile. Awake adds the StatisticsController exposed as
 * Controller, whose UIScale the subclasses read for their layout offsets.
 */
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Utils;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Localizations;
using PeldaRia.UI;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.Statistics
{
    public abstract class StatisticsViewBase : UIView
    {
        // Constants

        const string BackgroundImagePath = "Images/Backgrounds/screen-background-half_res";

        /// <summary>
        /// Resources paths for each tile's background sprite, passed to StatisticView.Set.
        /// </summary>
        const string distanceBackgroundImage = "Images/Statistics/statsBackgroundDistance";
        const string distanceToFinishBackgroundImage = "Images/Statistics/statsBackgroundFinish";
        const string elevationBackgroundImage = "Images/Statistics/statsBackgroundElevation";
        const string slopeBackgroundImage = "Images/Statistics/statsBackgroundSlope";
        const string powerBackgroundImage = "Images/Statistics/statsBackgroundPower";
        const string tssIfBackgroundImage = "Images/Statistics/statsBackgroundTssIf";
        const string speedBackgroundImage = "Images/Statistics/statsBackgroundSpeed";
        const string energyBackgroundImage = "Images/Statistics/statsBackgroundEnergy";
        const string heartRateBackgroundImage = "Images/Statistics/statsBackgroundHeart";

        // Properties

        public StatisticsController Controller { get; private set; }

        // Fields

        UIRawImage backgroundImage;

        /// <summary>
        /// Assigned by subclasses in their Initialize through CreateStatisticsTitle; the base class
        /// never creates them.
        /// </summary>
        protected UILabel routeStatsTitleLabel;
        protected UILabel activityStatsTitleLabel;

        protected UIRect routeStats;
        protected UIRect activityStats;

        StatisticView distanceStatistic;
        StatisticView distanceToFinishStatistic;
        StatisticView elevationStatistic;
        StatisticView slopeStatistic;
        /// <summary>
        /// Protected so that the mobile subclass can hide this tile in compact mode.
        /// </summary>
        protected StatisticView tssIfStatistic;
        StatisticView powerStatistic;
        StatisticView speedStatistic;
        StatisticView energyStatistic;
        StatisticView heartRateStatistic;

        // Abstract

        protected abstract void SetGridLayout(GridLayoutGroup grid);

        /// <summary>
        /// Receives the compact flag; each subclass decides which tiles and titles to hide and how
        /// to resize or reposition the grids.
        /// </summary>
        public abstract void SetSize(bool compact);

        // Life Cycle

        protected override void Awake()
        {
            // The analytics send is started and not awaited, since Awake is not async.
            base.Awake();

            // Create controller
            Controller = this.AddComponent<StatisticsController>();


            // log New panel display event
            this.GetAnalytics().GetElementDisplayEvent("StatisticsView").SendAsync().AsyncCall();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Pointer hits pass through this view itself instead of being caught by it.
            RaycastTarget = false;

            // Background image
            backgroundImage = UIRect.Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            // Unity UI draws children in sibling order, so making the image the first child keeps
            // it behind the grids and titles.
            backgroundImage.SetAsFirstSibling();
            backgroundImage.Alpha = 0.88f;

            // Route statistics
            routeStats = UIRect.Create<UIRect>(transform);
            // SetGridLayout runs inside base.Initialize, before a subclass's own Initialize body
            // runs. Overrides therefore must not rely on fields the subclass sets later.
            SetGridLayout(routeStats.AddComponent<GridLayoutGroup>());

            // The grid arranges tiles in sibling order, so the creation order here is the order on
            // screen, unless a subclass changes sibling indices.
            distanceStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            distanceToFinishStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            elevationStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            slopeStatistic = UIRect.Create<StatisticView>(routeStats.transform);


            // Activity statistics
            activityStats = UIRect.Create<UIRect>(transform);
            SetGridLayout(activityStats.AddComponent<GridLayoutGroup>());
            
            powerStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            tssIfStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            speedStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            energyStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            heartRateStatistic = UIRect.Create<StatisticView>(activityStats.transform);
        }

        /// <summary>
        /// The title label is parented to this view, not to a grid, so subclasses position it
        /// themselves in LayoutChildren.
        /// </summary>
        protected UILabel CreateStatisticsTitle(string title, int fontSize)
        {
            UILabel statisticsTitleLabel = LabelFactory.Create(transform, fontSize, Fonts.WorkSansBlack);

            statisticsTitleLabel.Text = title;
            statisticsTitleLabel.Color = Colors.White;

            return statisticsTitleLabel;
        }

        // Route statistics

        public void SetDistanceStatistic(double distance, UnitSystem unitSystem)
        {
            // The value is formatted before the NaN check. For NaN only the number becomes "N/A",
            // and the unit from element 1 is still shown in the badge.
            string[] result = Utils.Units.FormatDistanceParts(distance, unitSystem);

            distanceStatistic.Set(
                distanceBackgroundImage,
                I18n.Training.Get("statisticsDistanceTitle"),
                double.IsNaN(distance) ? "N/A" : result[0],
                result[1]
            );
        }

        public void SetDistanceToFinishStatistic(double distanceToFinish, UnitSystem unitSystem)
        {
            string[] result = Utils.Units.FormatDistanceParts(distanceToFinish, unitSystem);

            distanceToFinishStatistic.Set(
                distanceToFinishBackgroundImage,
                I18n.Training.Get("statisticsToFinishTitle"),
                double.IsNaN(distanceToFinish) ? "N/A" : result[0],
                result[1]
            );
        }

        public void SetElevationStatistic(double elevation, UnitSystem unitSystem)
        {
            string[] result = Utils.Units.FormatClimbParts(elevation, unitSystem);

            elevationStatistic.Set(
                elevationBackgroundImage,
                I18n.Training.Get("statisticsElevationTitle"),
                double.IsNaN(elevation) ? "N/A" : result[0],
                result[1]
            );
        }

        /// <summary>
        /// Slope is formatted without a unit system. The average goes in the main value with its
        /// unit, and the maximum goes in the secondary value.
        /// </summary>
        public void SetSlopeStatistic(double averageSlope, double maxSlope)
        {
            string[] averageResult = Utils.Units.FormatSlopeParts(averageSlope);
            string[] maxResult = Utils.Units.FormatSlopeParts(maxSlope);

            slopeStatistic.Set(
                slopeBackgroundImage,
                I18n.Training.Get("statisticsSlopeTitle"),
                double.IsNaN(averageSlope) ? "N/A" : averageResult[0],
                averageResult[1],
                StatisticView.BadgeSize.Normal,
                double.IsNaN(maxSlope) ? "N/A" : maxResult[0],
                I18n.Training.Get("statisticsAvgLabel"),
                I18n.Training.Get("statisticsMaxLabel")
            );
        }

        // Activity statistics

        public void SetPowerStatistics(double averagePower, double maxPower)
        {
            string[] averageResult = Utils.Units.FormatPowerParts(averagePower);
            string[] maxResult = Utils.Units.FormatPowerParts(maxPower);

            powerStatistic.Set(
                powerBackgroundImage,
                I18n.Training.Get("statisticsPowerTitle"),
                double.IsNaN(averagePower) ? "N/A" : averageResult[0],
                averageResult[1],
                StatisticView.BadgeSize.Normal,
                double.IsNaN(maxPower) ? "N/A" : maxResult[0],
                I18n.Training.Get("statisticsAvgLabel"),
                I18n.Training.Get("statisticsMaxLabel")
            );
        }

        /// <summary>
        /// Passing null units hides the badge. Both numbers use two decimals, so a TSS of 45.678
        /// shows as "45.68", with the intensity as the secondary value.
        /// </summary>
        public void SetTssIfStatistic(double tss, double intensity)
        {
            tssIfStatistic.Set(
                tssIfBackgroundImage,
                I18n.Training.Get("statisticsTssIfTitle"),
                double.IsNaN(tss) ? "N/A" : tss.ToString("0.00"),
                null,
                mainValueTitle: I18n.Training.Get("statisticsTssLabel"),
                secondaryValue: double.IsNaN(intensity) ? "N/A" : intensity.ToString("0.00"),
                secondaryValueTitle: I18n.Training.Get("statisticsIfLabel")
            );
        }

        public void SetSpeedStatistic(double averageSpeed, double maxSpeed, UnitSystem unitSystem)
        {
            string[] averageResult = Utils.Units.FormatSpeedParts(averageSpeed, unitSystem);
            string[] maxResult = Utils.Units.FormatSpeedParts(maxSpeed, unitSystem);

            speedStatistic.Set(
                speedBackgroundImage,
                I18n.Training.Get("statisticsSpeedTitle"),
                double.IsNaN(averageSpeed) ? "N/A" : averageResult[0],
                averageResult[1],
                StatisticView.BadgeSize.Wide,
                double.IsNaN(maxSpeed) ? "N/A" : maxResult[0],
                I18n.Training.Get("statisticsAvgLabel"),
                I18n.Training.Get("statisticsMaxLabel")
            );
        }

        public void SetEnergyStatistic(double joules)
        {
            string[] result = Utils.Units.FormatEnergyParts(joules);

            energyStatistic.Set(
                energyBackgroundImage,
                I18n.Training.Get("statisticsEnergyTitle"),
                double.IsNaN(joules) ? "N/A" : result[0],
                result[1]
            );
        }

        public void SetHeartRateStatistic(double averageHeartRate, double maxHeartRate)
        {
            string[] averageResult = Utils.Units.FormatHeartRateParts(averageHeartRate);
            string[] maxResult = Utils.Units.FormatHeartRateParts(maxHeartRate);

            // The heart-rate unit is upper-cased before it goes into the badge.
            heartRateStatistic.Set(
                heartRateBackgroundImage,
                I18n.Training.Get("statisticsHeartRateTitle"),
                double.IsNaN(averageHeartRate) ? "N/A" : averageResult[0],
                averageResult[1].ToUpper(),
                StatisticView.BadgeSize.Wide,
                double.IsNaN(maxHeartRate) ? "N/A" : maxResult[0],
                I18n.Training.Get("statisticsAvgLabel"),
                I18n.Training.Get("statisticsMaxLabel")
            );
        }

        // Layout

        protected override void LayoutChildren()
        {
            // The background texture is stretched over the whole view at its origin on each layout
            // pass, so it follows size changes.
            base.LayoutChildren();

            // Background image

            backgroundImage.Size = Size;
            backgroundImage.Position = Vector2.zero;
        }
    }
}
