/*
 * Renders one row of the activities list: the date and time, the title and the upload state of one
 * activity, two buttons to upload again or delete, and a waiting indicator. Initialize builds all
 * the children once. Each time the row is bound, the controller calls SetName, SetDate and
 * SetImportState, and SetImportState alone decides whether the buttons and the progress circle are
 * visible. LayoutChildren lines the columns up left to right, and each column starts after the
 * previous widths plus a fixed gap.
 */
using Sydenor.Backend.Activity;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity
{
    public class ActivityView : UIListViewItem
    {
        public const int ViewHeight = 80;

        /// <summary>
        /// The gap in points between columns, also used as the height of every label.
        /// </summary>
        private const float Spacing = 20;

        private UILabel dateLabel;
        private UILabel timeLabel;
        private UILabel nameLabel;
        private UILabel importStateLabel;
        public UIButton UploadAgainButton { get; private set; }
        public UIButton DeleteButton { get; private set; }
        private UIView progressBackground;
        private UIWaitingIndicatorView waitingIndicator;

        protected override void Initialize()
        {
            base.Initialize();

            dateLabel = LabelFactory.Create(transform, 16, Fonts.DriveMonoExtraBold);
            dateLabel.Color = Colors.White;
            dateLabel.Alignment = TextAnchor.MiddleLeft;
            // The width of this column, 105, feeds into every later x offset through
            // dateLabel.Width.
            dateLabel.Size = new Vector2(105, Spacing);

            timeLabel = LabelFactory.Create(transform, 16, Fonts.DriveMonoExtraBold);
            timeLabel.Color = Colors.White;
            timeLabel.Alignment = TextAnchor.MiddleLeft;
            timeLabel.Size = new Vector2(105, Spacing);

            nameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            // Long titles are cut off instead of wrapping onto extra lines.
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.Size = new Vector2(250, Spacing);

            importStateLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            importStateLabel.Size = new Vector2(143, Spacing);
            importStateLabel.Alignment = TextAnchor.MiddleCenter;

            UploadAgainButton = ButtonFactory.CreateBlue(transform, I18n.Other.Get("activityUploadAgain"), null, ButtonSize.Plain, ButtonStyle.Plain);

            DeleteButton = ButtonFactory.CreateOrange(transform, I18n.General.Get("deleteButton"), null, ButtonSize.Plain, ButtonStyle.Plain);

            // progress
            progressBackground = Create<UIView>(transform);
            progressBackground.Size = new Vector2(44, 44);
            progressBackground.BackgroundColor = Colors.White;
            // A radius of half the 44-point size makes the background a circle.
            progressBackground.SetCornerRadius(22);

            waitingIndicator = Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(progressBackground);
            // The indicator is started once. From then on, its visibility is driven only through
            // progressBackground.Hidden.
            waitingIndicator.Show();

            // Hidden until SetImportState receives Uploading.
            progressBackground.Hidden = true;
        }

        public void SetName(string name)
        {
            nameLabel.Text = name;
        }

        public void SetDate(DateTime date)
        {
            // Uses the current culture's short date and long time patterns.
            dateLabel.Text = date.ToShortDateString();
            timeLabel.Text = date.ToLongTimeString();
        }

        public void SetImportState(ActivityUploadState uploadState)
        {
            switch (uploadState)
            {
                case ActivityUploadState.Uploading:
                    importStateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");
                    importStateLabel.Color = Colors.Blue;
                    break;

                case ActivityUploadState.Success:
                    importStateLabel.Text = I18n.Other.Get("activityDetailSuccessStateLabel");
                    importStateLabel.Color = Colors.Green;
                    break;

                case ActivityUploadState.Error:
                // An activity in state None is shown the same way as a failed upload.
                case ActivityUploadState.None:
                    importStateLabel.Text = I18n.Other.Get("activityDetailErrorStateLabel");
                    importStateLabel.Color = Colors.Orange;
                    break;
            }

            // The buttons appear only for Error and None. For Uploading and Success both are
            // hidden and upload is not clickable.
            bool showButtons = uploadState == ActivityUploadState.Error || uploadState == ActivityUploadState.None;
            UploadAgainButton.Hidden = DeleteButton.Hidden = !showButtons;
            UploadAgainButton.Interactable = showButtons;

            // The progress circle shows only for Uploading.
            progressBackground.Hidden = !(uploadState == ActivityUploadState.Uploading);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dateLabel.Layout(0, 0.5f, 0, 0.5f, Spacing, 0, 0, 30);
            timeLabel.Layout(0, 0.5f, 0, 0.5f, Spacing, 30, 0, 0);

            // Each x offset is the sum of the earlier widths plus one Spacing per gap. Name starts
            // at 20 + 105 + 20 = 145, the state label at 145 + 250 + 20 = 415, and upload again at
            // 415 + 143 + 20 = 578.
            nameLabel.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing, 0, 0, 0);

            importStateLabel.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing, 0, 0, 0);

            UploadAgainButton.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing + importStateLabel.Width + Spacing, 0, 0, 0);

            DeleteButton.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing + importStateLabel.Width + Spacing + UploadAgainButton.Width + Spacing, 0, 0, 0);

            // The circle starts right after the name column with no gap, at 20 + 105 + 20 + 250 =
            // 395, so it overlaps the start of the state label at 415.
            progressBackground.Layout(0, 0.5f, 0, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width, 0, 0, 0);
        }
    }
}
