/*
 * Lays out the last-activities screen shared by all platforms: a title bar with a close button, a
 * rounded list of activities, and an empty-state panel with a message and a training diary button.
 * Initialize wires the diary button to the controller that Awake adds and reads that controller's
 * build configuration. Each reload of the list is reported through ActivitiesUpdated, and
 * OnActivitiesUpdated then switches between the list and the empty panel. Subclasses choose the
 * title view and can extend those hooks.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Menu.Activity
{
    public abstract class LastActivitiesScreenBase : BaseScreen
    {
        protected TitleViewBase titleView;
        protected ActivitiesListView activitiesListView;
        protected UIView noActivitiesView;
        protected UILabel noActivitiesLabel;
        protected UIButton trainingDiaryButton;

        private LastActivitiesScreenController controller;

        /// <summary>
        /// Each platform subclass supplies its own title view. It must not be null, because
        /// Initialize sets its title and close action straight away.
        /// </summary>
        protected abstract TitleViewBase CreateTitleView();

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<LastActivitiesScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();
            CloseOnEscape = true;

            // title view
            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Other.Get("lastActivitiesTitle"));
            titleView.CloseButtonAction = Close;

            // list
            activitiesListView = Create<ActivitiesListView>(transform);
            // Keeps 100 points of margin across and 150 down. A 1280 by 720 screen, for example,
            // gets a 1180 by 570 list.
            activitiesListView.Size = new Vector2(Width - 100, Height - 150);
            activitiesListView.SetCornerRadius(16);
            activitiesListView.MaskChildren = true;
            activitiesListView.BackgroundColor = Colors.White25;
            // Every reload of the list is reported here, and this decides whether the list or the
            // empty panel is shown.
            activitiesListView.ActivitiesUpdated = OnActivitiesUpdated;

            // no activities
            noActivitiesView = Create<UIView>(transform, "noActivitiesView");
            noActivitiesView.Size = new Vector2(368, 125);
            noActivitiesView.SetCornerRadius(16);
            noActivitiesView.BackgroundColor = Colors.White25;

            noActivitiesLabel = LabelFactory.Create(noActivitiesView.transform, 16, Fonts.WorkSansBlack);
            noActivitiesLabel.Size = new Vector2(336, 63);
            noActivitiesLabel.Color = Colors.White;
            noActivitiesLabel.Text = I18n.Other.Get("lastActivitiesAllUploadedLabel");

            // training diary button
            trainingDiaryButton = ButtonFactory.CreateBlue(noActivitiesView.transform, I18n.Other.Get("lastActivitiesOpenDiaryButton"));
            trainingDiaryButton.OnClick.AddListener(controller.ShowTrainingDiary);

            // Lorvavo
            if (controller.BuildConfig.IsLorvavoApp)
            {
                // In this build the diary button is hidden and the panel is 30 points shorter than
                // its default 125.
                noActivitiesView.Size = new Vector2(368, 95);
                trainingDiaryButton.Hidden = true;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Layout(0.5f, 0, 0.5f, 0);

            // The size is set again on each layout pass so the list follows changes to the screen
            // size.
            activitiesListView.Size = new Vector2(Width - 100, Height - 150);
            // Placed directly below the title view, offset by its height.
            activitiesListView.Layout(0.5f, 0, 0.5f, 0, 0, titleView.GetHeight(), 0, 0);

            noActivitiesView.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            noActivitiesLabel.Layout(0.5f, 0, 0.5f, 0);
            trainingDiaryButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
        }

        protected virtual void ShowNoActivitiesView(bool show)
        {
            // The list and the empty panel are shown one at a time: activating one deactivates the
            // other.
            activitiesListView.Active = !show;
            noActivitiesView.Active = show;
        }

        protected virtual void OnActivitiesUpdated(IList<ActivityData> activities)
        {
            // A null list and an empty list both count as no activities. A list of 3 hides the
            // panel.
            bool showNoActivitiesView = (activities?.Count ?? 0) == 0;
            ShowNoActivitiesView(showNoActivitiesView);
        }
    }
}
