/*
 * Desktop version of the statistics screen. It uses fixed 139×132 grid cells with 4×5 spacing,
 * 24-point titles, and three extra activity tiles: W/kg, FTP and cadence. Compact mode hides the
 * three extra tiles and widens the activity grid so the remaining five fit on one row.
 * LayoutChildren stacks titles and grids at fixed vertical offsets, moved up by an amount picked
 * from Controller.UIScale.
 */
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Utils;
using PeldaRia.UI;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticsViewDesktop : StatisticsViewBase
    {
        // Constants

        const string wpkgBackgroundImage = "Images/Statistics/statsBackgroundWpkg";
        const string ftpBackgroundImage = "Images/Statistics/statsBackgroundFtp";
        const string cadenceBackgroundImage = "Images/Statistics/statsBackgroundCadence";

        // Fields

        StatisticView ftpStatistic;
        StatisticView wpkgStatistic;
        StatisticView cadenceStatistic;

        // Function

        public override void SetSize(bool compact)
        {
            // Compact mode leaves power, TSS/IF, speed, energy and heart rate visible in the
            // activity grid.
            ftpStatistic.Active = !compact;
            wpkgStatistic.Active = !compact;
            cadenceStatistic.Active = !compact;

            SetActivityStatisticsWidth(compact);
        }

        // Life Cycle

        protected override void Initialize()
        {
            base.Initialize();

            // With zero padding, 570 fits four 139 wide cells (4×139 + 3×4 = 568). The activity
            // height of 269 holds two 132 high rows with 5 spacing, and the route height of 132
            // holds one row.
            routeStats.Size = new Vector2(570, 132);
            activityStats.Size = new Vector2(570, 269);

            routeStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsRouteStatisticsTitle"), 24);
            activityStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsActivityStatisticsTitle"), 24);

            // These tiles are created after base.Initialize, so they start after heart rate. The
            // two index moves give the order power, W/kg, FTP, TSS/IF, speed, energy, heart rate,
            // cadence.
            wpkgStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            ftpStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            cadenceStatistic = UIRect.Create<StatisticView>(activityStats.transform);

            wpkgStatistic.transform.SetSiblingIndex(1);
            ftpStatistic.transform.SetSiblingIndex(2);
        }

        public void SetWpkgStatistic(double averageWpkg, double maxWpkg)
        {
            // Only the numbers are used. The null units hide the badge, and average and maximum
            // appear as main and secondary values.
            string[] averageResult = Utils.Units.FormatWkgParts(averageWpkg);
            string[] maxResult = Utils.Units.FormatWkgParts(maxWpkg);

            wpkgStatistic.Set(
                wpkgBackgroundImage,
                I18n.Training.Get("statisticsWpkgTitle"),
                double.IsNaN(averageWpkg) ? "N/A" : averageResult[0],
                null,
                mainValueTitle: I18n.Training.Get("statisticsAvgLabel"),
                secondaryValue: double.IsNaN(maxWpkg) ? "N/A" : maxResult[0],
                secondaryValueTitle: I18n.Training.Get("statisticsMaxLabel")
            );
        }

        public void SetFtpStatistic(double averageFtp, double maxFtp)
        {
            string[] averageResult = Utils.Units.FormatFtpParts(averageFtp);
            string[] maxResult = Utils.Units.FormatFtpParts(maxFtp);

            ftpStatistic.Set(
                ftpBackgroundImage,
                I18n.Training.Get("statisticsFtpTitle"),
                double.IsNaN(averageFtp) ? "N/A" : averageResult[0],
                averageResult[1],
                StatisticView.BadgeSize.Wide,
                double.IsNaN(maxFtp) ? "N/A" : maxResult[0],
                I18n.Training.Get("statisticsAvgLabel"),
                I18n.Training.Get("statisticsMaxLabel")
            );
        }

        public void SetCadenceStatistic(double averageCadence, double maxCadence)
        {
            string[] averageResult = Utils.Units.FormatCadenceParts(averageCadence);
            string[] maxResult = Utils.Units.FormatCadenceParts(maxCadence);

            cadenceStatistic.Set(
                cadenceBackgroundImage,
                I18n.Training.Get("statisticsCadenceTitle"),
                double.IsNaN(averageCadence) ? "N/A" : averageResult[0],
                averageResult[1].ToUpper(),
                StatisticView.BadgeSize.Wide,
                double.IsNaN(maxCadence) ? "N/A" : maxResult[0],
                I18n.Training.Get("statisticsAvgLabel"),
                I18n.Training.Get("statisticsMaxLabel")
            );
        }

        // Layout

        protected override void SetGridLayout(GridLayoutGroup grid)
        {
            grid.cellSize = new Vector2(139, 132);
            grid.spacing = new Vector2(4, 5);
        }

        float GetTopOffset()
        {
            // Float cases match only exact values. Any other scale, such as 1.25, falls through to
            // 0.
            switch (Controller.UIScale)
            {
                case 1.0f:
                    return 0f;
                case 1.1f:
                case 1.2f:
                case 1.3f:
                    return 30f;
                case 1.4f:
                    return 40f;
                case 1.5f:
                    return 50f;
            }

            return 0f;
        }

        private void SetActivityStatisticsWidth(bool compact) {
            // 711 is exactly five cells (5×139 + 4×4), so the five tiles left in compact mode fit
            // on one row. The 570 width gives four per row.
            activityStats.Size = new Vector2(compact ? 711 : 570, 269);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Label titles

            routeStatsTitleLabel.Size = new Vector2(Width, 30);
            activityStatsTitleLabel.Size = new Vector2(Width, 30);

            // Each offset is reduced by the same top offset. For example, at UIScale 1.4 the route
            // title sits at 70.5 and the route grid at 128.5. The 58 gap between title and grid is
            // the same at every scale.
            routeStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f,  0, 110.5f - GetTopOffset(), 0, 0);
            routeStats.Layout(0.5f, 0f, 0.5f, 0f,  0, 168.5f - GetTopOffset(), 0, 0);
            activityStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f,  0, 330.5f - GetTopOffset(), 0, 0);
            activityStats.Layout(0.5f, 0f, 0.5f, 0f,  0, 388.5f - GetTopOffset(), 0, 0);
        }
    }
}
