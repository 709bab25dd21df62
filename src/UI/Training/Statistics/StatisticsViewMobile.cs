/*
 * Mobile version of the statistics screen, with 167×156 cells, 36-point titles, and a 855 wide
 * activity grid that holds five tiles per row. Compact mode hides the TSS/IF tile and the activity
 * title, retitles the route title, and stacks everything by setting Bottom values directly.
 * Leaving compact mode runs LayoutChildren again to restore the normal positions.
 */
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Utils;
using PeldaRia.UI;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticsViewMobile : StatisticsViewBase
    {
        // Function

        public override void SetSize(bool compact)
        {
            tssIfStatistic.Active = !compact;

            activityStatsTitleLabel.Active = !compact;
            routeStatsTitleLabel.Text = I18n.Training.Get(compact ? "statisticsStatisticsTitleCompact" : "statisticsRouteStatisticsTitle");

            if (compact)
            {
                // The elements are stacked 10 apart: activity grid at Height - 10, the route grid
                // its height plus 10 further, then the title past the route grid.
                activityStats.Left = routeStats.Left;
                activityStats.Bottom = Height - 10;
                routeStats.Bottom = Height - 10 - activityStats.Height - 10;
                routeStatsTitleLabel.Bottom = Height - 10 - activityStats.Height - 10 - routeStats.Height - 10;
            }
            else
            {
                // LayoutChildren recentres both grids and the titles, replacing the Bottom values
                // set in compact mode.
                activityStats.CenterX = routeStats.CenterX;
                LayoutChildren();
            }
        }

        // Life Cycle

        protected override void Initialize()
        {
            base.Initialize();

            // 855 = 5×167 + 4×5, so five activity tiles fit per row; at 684, the route grid holds
            // four.
            routeStats.Size = new Vector2(684, 156);
            activityStats.Size = new Vector2(855, 156);

            routeStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsRouteStatisticsTitle"), 36);
            activityStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsActivityStatisticsTitle"), 36);
        }

        // Layout

        protected override void SetGridLayout(GridLayoutGroup grid)
        {
            grid.cellSize = new Vector2(167, 156);
            grid.spacing = new Vector2(5, 6);
        }

        float GetTopOffset()
        {
            // Only scales 1.0 to 1.3 are matched here. Every other value, including 1.4 and 1.5,
            // gets 0.
            switch (Controller.UIScale)
            {
                case 1.0f:
                case 1.1f:
                    return 50f;
                case 1.2f:
                case 1.3f:
                    return 80f;
            }

            return 0f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Label titles

            routeStatsTitleLabel.Size = new Vector2(Width, 40);
            activityStatsTitleLabel.Size = new Vector2(Width, 40);

            routeStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f,  0, 110.5f - GetTopOffset(), 0, 0);
            routeStats.Layout(0.5f, 0f, 0.5f, 0f,  0, 168.5f - GetTopOffset(), 0, 0);
            activityStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f,  0, 330.5f - GetTopOffset(), 0, 0);
            activityStats.Layout(0.5f, 0f, 0.5f, 0f,  0, 388.5f - GetTopOffset(), 0, 0);
        }
    }
}
