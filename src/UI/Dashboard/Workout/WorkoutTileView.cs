/*
 * Dashboard tile with two tabs, training plans (id 0) and workouts (id 1), mapped to and from
 * WorkoutTileTab by two static helpers. WorkoutTileViewController loads data for a tab
 * asynchronously: the training-plan tab at start, then whichever tab is selected on each change or
 * reload. CreatePage chooses the page type from the tab and from whether a training plan is
 * active, reusing the recyclable page when it has that type. SetPageData fills the page from the
 * controller's lists and returns false once pageId runs past them. The analytics overrides report
 * the shown content id and tab name.
 */
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Dashboard.DashboardTile;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using System;
using System.Linq;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.UI.Dashboard.Workout
{
    public class WorkoutTileView : DashboardTileView
    {
        const string WorkoutIconPath = "Images/Icons/icon-fitness";
        const string TrainingPlanIconPath = "Images/Icons/icon-training-plan";

        WorkoutTileViewController controller;

        protected override void Awake()
        {
            base.Awake();

            controller = gameObject.AddComponent<WorkoutTileViewController>();
        }

        public WorkoutTileTab CurrentTab => MapPageIdToType(CurrentTabId);

        protected override void Initialize()
        {
            base.Initialize();

            // The calls add training plans first and workouts second, the same order as ids 0 and
            // 1 in MapPageIdToType.
            AddTabButton(I18n.Dashboard.Get("workoutTileTabTrainingPlans"), TrainingPlanIconPath);
            AddTabButton(I18n.Dashboard.Get("workoutTileTabWorkouts"), WorkoutIconPath);

            // Only the training-plan tab's data is requested at start.
            controller.LoadDataAsync(WorkoutTileTab.TrainingPlan).AsyncCall();
        }

        public void ReloadCurrentTab()
        {
            controller.LoadDataAsync(MapPageIdToType(CurrentTabId)).AsyncCall();
        }

        public void ProcessTabPages(WorkoutTileTab type)
        {
            ProcessTabPages(MapTypeToPageId(type));
        }

        protected override TilePageView CreatePage(int tabId, TilePageView recyclablePage)
        {
            switch (MapPageIdToType(tabId))
            {
                case WorkoutTileTab.TrainingPlan:
                    if (!controller.IsAnTrainingPlanActive)
                    {
                        // The as cast yields null for a missing or differently typed recycled
                        // page, so a fresh page is created instead.
                        return recyclablePage as TrainingPlanPageView ?? UIRect.Create<TrainingPlanPageView>();
                    }

                    if (controller.IsAnTrainingPlanActive)
                    {
                        // With an active plan, this tab lists that plan's workouts instead of the
                        // plans.
                        return recyclablePage as TrainingPlanWorkoutPageView ?? UIRect.Create<TrainingPlanWorkoutPageView>();
                    }
                    break;

                case WorkoutTileTab.Workout:
                    return recyclablePage as WorkoutPageView ?? UIRect.Create<WorkoutPageView>();
            }

            throw new ArgumentOutOfRangeException();
        }

        protected override void OnTabChange(int tabId, bool silent)
        {

            // Every tab switch reloads the data for the newly selected tab.
            controller.LoadDataAsync(MapPageIdToType(tabId)).AsyncCall();
        }

        protected override bool SetPageData(TilePageView page, int tabId, int pageId)
        {
            switch (MapPageIdToType(tabId))
            {
                case WorkoutTileTab.TrainingPlan:
                    if (controller.IsAnTrainingPlanActive)
                    {
                        // A pageId at or past the end of the unit list returns false and leaves
                        // the page unfilled.
                        if (controller.ActiveTrainingPlanUnits == null ||
                            controller.ActiveTrainingPlanUnits.Count <= pageId)
                        {
                            return false;
                        }

                        var unit = controller.ActiveTrainingPlanUnits[pageId];
                        if (unit.UnitType == TrainingPlanUnitType.Workout)
                        {
                            // The unit is matched to a workout by id; if none matches, the page is
                            // left as it was and the method still returns true.
                            var workout =
                                controller.ActiveTrainingPlanWorkouts.FirstOrDefault(w => w.Id == unit.UnitId);
                            if (workout != null)
                            {
                                ((TrainingPlanWorkoutPageView)page).Set(workout, controller.ActiveTrainingPlanItem);
                            }
                        }
                        else
                        {
                            // Only workout units are handled; any other unit type throws.
                            throw new NotImplementedException($"Workout type {unit.UnitType} not implemented");
                        }
                    }
                    else
                    {
                        if (controller.TrainingPlans == null || controller.TrainingPlans.Count <= pageId)
                        {
                            return false;
                        }

                        ((TrainingPlanPageView)page).Set(controller.TrainingPlans[pageId]);
                    }

                    break;

                case WorkoutTileTab.Workout:
                    if (controller.RecommendedWorkouts == null || controller.RecommendedWorkouts.Count <= pageId)
                    {
                        return false;
                    }

                    ((WorkoutPageView)page).Set(controller.RecommendedWorkouts[pageId]);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return true;
        }

        /// <summary>
        /// Inverse of MapPageIdToType; both have to change together if tabs are added.
        /// </summary>
        static int MapTypeToPageId(WorkoutTileTab type)
        {
            switch (type)
            {
                case WorkoutTileTab.TrainingPlan: return 0;
                case WorkoutTileTab.Workout:      return 1;
                default:                          throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        static WorkoutTileTab MapPageIdToType(int tabId)
        {
            switch (tabId)
            {
                case 0:  return WorkoutTileTab.TrainingPlan;
                case 1:  return WorkoutTileTab.Workout;

                // The message counts the enum's names, so with two members it reads "There is just
                // 2 workout types".
                default: throw new ArgumentOutOfRangeException(nameof(tabId), tabId,
                                                               $"There is just {Enum.GetNames(typeof(WorkoutTileTab)).Length} workout types, and this tab button has id {tabId}");
            }
        }

#region Analytics
        /// <summary>
        /// Any exception, such as a page of an unexpected type or missing data, is logged as a
        /// warning and yields an empty string.
        /// </summary>
        public override object AnalyticsContentId()
        {
            try
            {
                switch (MapPageIdToType(CurrentTabId))
                {
                    case WorkoutTileTab.TrainingPlan:
                        if (!controller.IsAnTrainingPlanActive)
                        {
                            return ((TrainingPlanPageView)CurrentPage).Data.Id.ToString();
                        }

                        if (controller.IsAnTrainingPlanActive)
                        {
                            var page = (TrainingPlanWorkoutPageView)CurrentPage;
                            // Gives "planId/workoutId", for example "12/7"; a null plan item gives
                            // "/7".
                            return page.TrainingPlanItem?.Id + "/" + page.Data.Id;
                        }

                        break;

                    case WorkoutTileTab.Workout:
                        return ((WorkoutPageView)PageView.GetCurrentPage()).Data.Id.ToString();
                }

                throw new ArgumentOutOfRangeException();
            }
            catch (Exception e)
            {
                log.Warn(e, "Cannot obtain route info");
                return string.Empty;
            }
        }

        protected override string AnalyticsTabName(int tabId)
        {
            // The tab's enum name, such as "Workout".
            return MapPageIdToType(tabId).ToString();
        }

        public override object AnalyticsCurrentTabName()
        {
            var tab = MapPageIdToType(CurrentTabId);
            if (tab == WorkoutTileTab.TrainingPlan && controller.IsAnTrainingPlanActive)
            {
                // With an active plan, the first tab reports "TrainingPlan/Workouts".
                return tab + "/Workouts";
            }

            return tab.ToString();
        }
#endregion
    }
}
