/*
 * Builds the mobile training screen. It creates the mobile variants of the sub-views and sizes the
 * round toolbar buttons. It chooses chart visibility from the statistics state and the UI scale,
 * and centres the notification between the current-values view and its mirror on the right.
 */
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Training.Instructions;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class TrainingScreenMobile : TrainingScreenBase
    {
        #region Init
        protected override NearbyRidersViewBase CreateNearbyRidersView()
        {
            return UIRect.Create<NearbyRidersViewMobile>(transform);
        }

        protected override StatisticsViewBase CreateStatisticsView()
        {
            return UIRect.Create<StatisticsViewMobile>(transform);
        }

        protected override RidersViewBase CreateRidersView()
        {
            return UIRect.Create<RidersViewMobile>(transform);
        }

        protected override MagnetViewBase CreateMagnetView()
        {
            return UIRect.Create<SimpleMagnetView>(transform);
        }

        protected override InstructionsViewBase CreateInstructionslView()
        {
            return UIRect.Create<InstructionsViewMobile>(transform);
        }
        #endregion
        
        #region Visibility
        /// <summary>
        /// With statistics hidden, the nearby-riders list also needs a UI scale below 1.4, so at
        /// 1.4 it stays hidden even when its flag is set. With statistics shown, all three charts
        /// are hidden. Statistics use the big size only above scale 1.2, so exactly 1.2 stays
        /// small.
        /// </summary>
        protected override void UpdateViewsVisibility()
        {
            if (!Controller.StatisticsController.StatisticsDisplayed)
            {
                Controller.AltitudeChartController.SetVisibility(true);
                Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList && Controller.UIScale < 1.4f);
            }
            else
            {
                Controller.AltitudeChartController.SetVisibility(false);
                Controller.DetailAltitudeChartController.SetVisibility(false);
                Controller.NearbyRidersController.SetVisibility(false);
                Controller.StatisticsController.SetSize(Controller.UIScale > 1.2f);
            }

            base.UpdateViewsVisibility();
        }
        #endregion
        
        #region Layout
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Repeated on every layout pass so the dialogs stay drawn above the other children.
            dialogsView.SetAsLastSibling();

            menuButton.Size = new Vector2(66, 66);
            // A corner radius of half the 66-unit width makes each button a circle.
            menuButton.SetCornerRadius(menuButton.Width/2);
            menuButton.Image.Size = new Vector2(30, 30);

            pauseButton.Size = new Vector2(66, 66);
            pauseButton.SetCornerRadius(pauseButton.Width/2);
            pauseButton.Image.Size = new Vector2(24, 27);

            videoModeRearButton.Size = new Vector2(66, 66);
            videoModeRearButton.SetCornerRadius(videoModeRearButton.Width/2);
            // Video-mode icons are drawn at 27% of their native size, so a 100-unit sprite becomes
            // 27 units.
            videoModeRearButton.Image.Size = videoModeRearButton.Image.NativeSize * 0.27f;
            videoModeFrontButton.Size = new Vector2(66, 66);
            videoModeFrontButton.SetCornerRadius(videoModeFrontButton.Width/2);
            videoModeFrontButton.Image.Size = videoModeFrontButton.Image.NativeSize * 0.27f;
            videoModePanoButton.Size = new Vector2(66, 66);
            videoModePanoButton.SetCornerRadius(videoModePanoButton.Width/2);
            videoModePanoButton.Image.Size = videoModePanoButton.Image.NativeSize * 0.27f;

            // The video-mode buttons are anchored on the pause button here.
            LayoutVideoModeButtons(pauseButton);
        }

        protected override void LayoutNotificationView()
        {
            if (notificationView.ContentView == null)
            {
                return;
            }

            // The width is symmetric about the centre and leaves a 10-unit gap past the
            // current-values view on both sides. For example, with Width 1200 and
            // currentValuesView.Right 290, maxW is 2 * (600 - 300) = 600, and the cap of 640
            // leaves it at 600.
            var maxW = 2 * (Width/2 - (currentValuesView.Right + 10));
            notificationView.ContentView.MaxWidth = Mathf.Min(maxW, 640);
            notificationView.CenterX = Width/2;
            notificationView.Top = TrainingTimeView.Bottom + 17;
        }
#endregion
    }
}
