/*
 * Shows the current interval's bar at a main slot and the next interval's bar scaled down to its
 * right. When the workout time enters a new interval, the two swap roles with an animation.
 * PrepareIntervals must run first, since the component stays inactive until then; UpdateAnimator
 * is then called with the workout time on each update. Three references rotate between views. On a
 * change, the old current view becomes dissappearingView and slides out, and the next view becomes
 * current. When the slide finishes, RevealSegment reuses the departing view as the new next view.
 * For FTP and PowerWeight workouts, an extra label shows the target converted to watts.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
	public class WorkoutIntervalProgressViewAnimator : UIRect
	{
		protected override void Initialize()
		{
			base.Initialize();
			currentView = UIRect.Create<WorkoutIntervalProgressBarView>(base.transform, "View Alfa");
			nextView = UIRect.Create<WorkoutIntervalProgressBarView>(base.transform, "View Beta");
			targetValueLabel = LabelFactory.Create(base.transform, 28, Fonts.Workouts.FiraSansCondensed700);
			targetValueLabel.FontStyle = FontStyles.Bold;
			targetValueLabel.Color = Colors.Workouts.White;
			targetValueLabel.name = "targetValueLabel";
			Shadow shadow = targetValueLabel.AddComponent<Shadow>();
			shadow.effectColor = Colors.Workouts.Black48;
			shadow.effectDistance = new Vector2(-1f, -2f);
			Active = false;
		}

		public void PrepareIntervals(double WorkoutTime, WorkoutData WorkoutData, double userWeight, double userFtp)
		{
			Active = true;
			this.userWeight = userWeight;
			this.userFtp = userFtp;
			workoutData = WorkoutData;
			currentInterval = WorkoutData.GetInterval(WorkoutTime);
			// The next interval is the one that follows the current interval in the list.
			nextInterval = GetNextInterval();
			PrepareWorkoutUnits();
			if (nextInterval == null)
			{
				nextView.Hidden = true;
			}
			else
			{
				nextView.PrepareSegment(nextInterval, workoutData, currentModifficatorValueCached, WorkoutTime);
				// The default slot is applied only while the view is still at zero, so a view that
				// has already been placed keeps its position.
				if (nextView.Position == Vector2.zero)
				{
					nextView.Position = WorkoutIntervalProgressViewAnimator.NextIntervalPostion;
				}
				nextView.SetScaleXY(0.75f);
				nextView.PrepareTimer();
				// The upcoming view shows its value labels at 0.8 alpha, hides its captions and
				// keeps its bar fully visible.
				nextView.SetTransparent(0.8f, 0f, 1f);
			}
			PrepareCurrentSegment(WorkoutTime);
			if (workoutData.Type != WorkoutType.FTP && workoutData.Type != WorkoutType.PowerWeight)
			{
				targetValueLabel.Hidden = true;
			}
		}

		public void PrepareCurrentSegment(double WorkoutTime)
		{
			currentView.PrepareSegment(currentInterval, workoutData, currentModifficatorValueCached, WorkoutTime);
			if (currentView.Position == Vector2.zero)
			{
				currentView.Position = WorkoutIntervalProgressViewAnimator.MainIntervalPostion;
			}
			UpdateTargetValueLabel();
		}

		private void UpdateTargetValueLabel()
		{
			if (workoutData.Type == WorkoutType.FTP || workoutData.Type == WorkoutType.PowerWeight)
			{
				// The scaled target is converted to watts using the workout type, the user's
				// weight and FTP. It is then shown in parentheses with the Power formatter, and a
				// relayout is requested because the text width changes.
				double watts = WorkoutHelper.ConvertWorkoutUnitsToWatts((double)(currentInterval.PrimaryValue * currentModifficatorValueCached), this.workoutData.Type, this.userWeight, this.userFtp);
				targetValueLabel.Text = "(" + WorkoutHelper.GetUnitFormatter(WorkoutType.Power).Format(watts, UnitFormat.Style1) + ")";
				NeedsLayoutChildren = true;
			}
		}

		private void PrepareWorkoutUnits()
		{
			currentView.WorkoutTargetFormatter = WorkoutHelper.GetUnitFormatter(workoutData.Type);
			nextView.WorkoutTargetFormatter = currentView.WorkoutTargetFormatter;
		}

		private void ChangeSegmentsAnimation()
		{
			currentView.SetScaleAnimated(Vector3.one, 1f, null);
			currentView.SetPositionAnimated(WorkoutIntervalProgressViewAnimator.MainIntervalPostion, 1f, null);
			currentView.SetTransparentAnimated(1f, 1f, 1f);
			dissappearingView.SetTransparentAnimated(0f, 0f, 0f);
			// RevealSegment runs only after the departing view reaches its slot at -530.
			dissappearingView.SetPositionAnimated(WorkoutIntervalProgressViewAnimator.MainIntervalPostionDisappear, 1f, RevealSegment);
		}

		private void RevealSegment()
		{
			this.nextView = this.dissappearingView;
			if (this.nextInterval == null)
			{
				this.nextView.Hidden = true;
				return;
			}
			this.nextView.Position = WorkoutIntervalProgressViewAnimator.NextIntervalPostion;
			this.nextView.SetScaleXY(0.75f);
			this.nextView.SetTransparentAnimated(0.8f, 0f, 1f);
			// The start time of 0 only matters until this view becomes current, when
			// PrepareCurrentSegment prepares it again with the real workout time.
			this.nextView.PrepareSegment(this.nextInterval, this.workoutData, this.currentModifficatorValueCached, 0.0);
			this.nextView.PrepareTimer();
			if (this.workoutData.Type == WorkoutType.FTP || this.workoutData.Type == WorkoutType.PowerWeight)
			{
				targetValueLabel.SetAlphaAnimated(1f, 0.5f, null);
			}
		}

		public void UpdateCurrentMultiplicator(float newValue)
		{
			this.currentModifficatorValueCached = newValue;
			this.currentView.UpdateValueChange(newValue);
			// nextView is null between a swap and the RevealSegment callback.
			if (this.nextView)
			{
				this.nextView.UpdateValueChange(newValue);
			}
			UpdateTargetValueLabel();
		}

		public void UpdateAnimator(double WorkoutTime)
		{
			if (currentInterval == null)
			{
				return;
			}
			// The current view hides itself after its end time, which stops all further updates.
			if (currentView.Hidden)
			{
				targetValueLabel.Hidden = true;
				currentInterval = null;
				return;
			}
			WorkoutIntervalData interval = workoutData.GetInterval(WorkoutTime);
			if (currentInterval != interval)
			{
				// If a second change comes before RevealSegment has run, the departing view is
				// taken as the incoming view.
				if (nextView == null)
				{
					nextView = dissappearingView;
				}
				currentInterval = interval;
				nextInterval = GetNextInterval();
				dissappearingView = currentView;
				currentView = nextView;
				nextView = null;
				// The incoming view is filled with the new interval's data before the animation
				// moves it into the main slot.
				PrepareCurrentSegment(WorkoutTime);
				ChangeSegmentsAnimation();
				if (workoutData.Type == WorkoutType.FTP || this.workoutData.Type == WorkoutType.PowerWeight)
				{
					if (nextInterval == null)
					{
						// On the last interval the watts label fades in here, because
						// RevealSegment returns early and does not fade it in; otherwise it stays
						// hidden until RevealSegment.
						targetValueLabel.Alpha = -2f;
						targetValueLabel.SetAlphaAnimated(1f, 1.5f, null);
					}
					else
					{
						targetValueLabel.Alpha = 0f;
					}
				}
			}
			currentView.UpdateData(WorkoutTime);
		}

		private WorkoutIntervalData GetNextInterval()
		{
			// If the current interval is not in the list, IndexOf gives -1, so the index becomes 0
			// and the first interval is returned.
			int index = workoutData.Intervals.IndexOf(currentInterval) + 1;
			return ((workoutData.Intervals.Count > index) ? workoutData.Intervals[index] : null);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			targetValueLabel.TrimSize();
			targetValueLabel.Layout(0f, 1f, 1f, 0f, -190f, 0f, 0f, -40f);
		}

		private const float ViewsSpace = 24f;

		/// <summary>
		/// With a bar width of 320 this is -160, which centres the main bar on the origin.
		/// </summary>
		private static readonly Vector2 MainIntervalPostion = new Vector2(-WorkoutIntervalProgressBarView.DefaultSize.x * 0.5f, 0f);

		private static readonly Vector2 MainIntervalPostionDisappear = new Vector2(-530f, 0f);

		/// <summary>
		/// The next slot is -160 + 320 + 24 = 184 across and 5.75 down.
		/// </summary>
		private static readonly Vector2 NextIntervalPostion = new Vector2(WorkoutIntervalProgressViewAnimator.MainIntervalPostion.x + WorkoutIntervalProgressBarView.DefaultSize.x + ViewsSpace, 5.75f);

		private float currentModifficatorValueCached = 1f;

		private WorkoutData workoutData;

		private WorkoutIntervalProgressBarView currentView;

		private WorkoutIntervalProgressBarView nextView;

		private WorkoutIntervalProgressBarView dissappearingView;

		private WorkoutIntervalData currentInterval;

		private WorkoutIntervalData nextInterval;

		private UILabel targetValueLabel;

		private double userWeight;

		private double userFtp;
	}
}
