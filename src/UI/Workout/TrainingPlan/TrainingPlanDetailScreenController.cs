/*
 * Loads a training plan's detail and its workouts through the injected managers, keeps the latest
 * detail as shared state, and passes results or failures to the owning
 * TrainingPlanDetailScreenBase. Join and Leave replace the stored detail with the server's
 * response. GoToNextUnit and card clicks open a workout detail screen on the screen stack.
 */
using System.Linq;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.WorkoutDetail;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.TrainingPlan
{
	public class TrainingPlanDetailScreenController : AppScreenController
	{
		#region Fields

		private ITrainingPlanManager trainingPlanManager;
		private WorkoutManager workoutManager;

		private TrainingPlanDetailScreenBase view;

		private int trainingPlanId;
		private TrainingPlanDetail detailData;

		#endregion

		#region Properties

		/// <summary>
		/// Before any detail is loaded, the state defaults to InProgress.
		/// </summary>
		public TrainingPlanState State => detailData?.TrainingPlanItem.State ?? TrainingPlanState.InProgress;
		public TrainingPlanUnit NextUnit => detailData?.NextUnit;
		public bool IsDetailLoaded => detailData != null;

		#endregion

		#region Init

		protected override void Awake()
		{
			base.Awake();

			trainingPlanManager = Caliburn.Micro.IoC.Get<ITrainingPlanManager>();
			workoutManager = Caliburn.Micro.IoC.Get<WorkoutManager>();
		
			view = GetComponent<TrainingPlanDetailScreenBase>();
		}

		#endregion

		#region Public Methods

		public void Set(TrainingPlanItem trainingPlan)
		{
			Set(trainingPlan.Id);
		}

		public void ReloadDetail()
		{
			Set(trainingPlanId);
		}

		/// <summary>
		/// The id is stored before any await, so ReloadDetail repeats the same request. Any
		/// exception from either call ends in ShowDetailError.
		/// </summary>
		private async void Set(int id)
		{
			trainingPlanId = id;

			try
			{
				detailData = await trainingPlanManager.GetTrainingPlanDetailAsync(trainingPlanId);
				// Requests the items for every workout id in the plan before the view builds its
				// cards, which read workouts through GetWorkout.
				await workoutManager.GetWorkoutItemsAsync(detailData.WorkoutIds.ToArray());

				// The awaits can finish after the screen is gone, so the view is not touched in
				// that case.
				if (IsDestroyed)
				{
					return;
				}

				view.SetDetail(detailData);
			}
			catch
			{
				view.ShowDetailError();
			}
		}

		public WorkoutData GetWorkout(int workoutId)
		{
			return workoutManager.GetWorkout(workoutId);
		}

		public async void Join()
		{
			// When there is no next unit, the method returns without calling back the view.
			if (detailData?.NextUnit == null)
			{
				return;
			}

			try
			{
				var detail = await trainingPlanManager.RegisterAsync(detailData.TrainingPlanItem.Id);
				detailData = detail;
				view.OnPlanJoined(detail);
			}
			catch
			{
				view.OnJoiningPlanFailed();
			}
		}

		public async void Leave()
		{
			try
			{
				detailData = await trainingPlanManager.LeaveAsync(detailData.TrainingPlanItem.Id);
				view.OnPlanLeft(detailData);
			}
			catch
			{
				view.OnLeavingPlanFailed();
			}
		}

		public void GoToNextUnit()
		{
			if (detailData?.NextUnit == null)
			{
				return;
			}

			if (detailData.NextUnit.UnitType == TrainingPlanUnitType.Workout)
			{
				var workout = GetWorkout(detailData.NextUnit.UnitId);
				ShowWorkoutDetailScreen(workout);
			}
			else
			{
				throw new System.NotImplementedException();
			}
		}

		public void ShowWorkoutDetailScreen(WorkoutData workout)
		{
			var workoutDetail = UIScreen.CreateScreen<WorkoutDetailScreenBase, WorkoutDetailScreenDesktop, WorkoutDetailScreenMobile, WorkoutDetailScreenDesktop>();
			// The current plan state is passed on to the workout detail screen.
			workoutDetail.Controller.Set(workout, -1, null, State);
			ScreensController.Push(workoutDetail);
		}

		#endregion
	}
}
