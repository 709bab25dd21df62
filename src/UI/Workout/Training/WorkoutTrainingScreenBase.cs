/*
 * Builds the workout training screen and wires its parts to a WorkoutTrainingScreenController.
 * Initialize creates the backdrop gradients, the value panels, the control buttons, the effort
 * view, the interval progress animator, the chart, a round position marker and a hidden countdown
 * label, and gives the controller each view's controller. The Show methods for the start, complete
 * and paused dialogs return early while their field is set, and the Hide methods clear the field.
 * LayoutChildren places every view against the screen size and the chart, then puts the
 * notification below either the displayed instruction or the interval progress bar. Subclasses
 * must supply the instructions view.
 */
using System;
using System.Collections;
using UnityEngine;
using Sydenor.Backend.Training;
using Sydenor.Backend.Workout;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using Sydenor;
using Sydenor.UI;
using Sydenor.UI.Career;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Instructions;
using Sydenor.UI.Workout.Career;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.Training.Controls;
using Sydenor.UI.Workout.Training.Dialogs;
using Sydenor.Utils;
using TMPro;

namespace Sydenor.UI.Workout.Training
{
	public abstract class WorkoutTrainingScreenBase : BaseTrainingScreen
	{
		/// <summary>
		/// Resources path of the cog sprite loaded by CreateMenuButton.
		/// </summary>
		private const string MenuButtonIconPath = "Images/Icons/icon-cog";
		
		/// <summary>
		/// Chart size in pixels, used both for the view's Size and for the texture made in
		/// UpdateChart.
		/// </summary>
		private const int ChartWidth = 960;
		private const int ChartHeight = 112;
		private const float MessageMinOffset = 245.0f;
		private const int MessageInset = 24;
		/// <summary>
		/// The "go" text shrinks from scale 1.0 to 0.9 over one second.
		/// </summary>
		private const float StartCountdownTextEffectSizeChange = -0.1f;
		private const float StartCountdownTextEffectDuration = 1.0f;
		/// <summary>
		/// Countdown digits scale from 1.0 up to 1.5 with the fractional part of the remaining
		/// time.
		/// </summary>
		private const float CountdownTextEffectSizeChange = 0.5f;

		protected WorkoutControlsView workoutControlsView;
		protected StartTrainingDialog startTrainingDialog;
		protected BaseDialog trainingCompleteDialog;
		protected TrainingPausedDialog trainingPausedDialog;
		/// <summary>
		/// Implementations create InstructionsView; layout copes with it being null.
		/// </summary>
		public abstract void InitInstructionsView();
		
		public InstructionsViewBase InstructionsView { get; protected set; }
		
		private MainTrainingValuesView mainValuesView;
		private PerformanceValuesView performanceValuesView;
		private TimeValuesView timeValuesView;

		private EffortView effortView;
		private WorkoutTrainingPlot chart;
		private UIView effortPoint;
		private UIRawImage topGradient;
		private UIRawImage bottomGradient;
		
		private WorkoutIntervalProgressViewAnimator intervalProgressViewAnimator;
		private UILabel countdownLabel;

		protected override void Initialize()
		{
			base.Initialize();
			
			topGradient = UIRect.Create<UIRawImage>(transform);
			topGradient.name = "topGradient";
			topGradient.Texture = CreateTopGradient();
			// Setting each gradient as first sibling draws it behind every other child; the bottom
			// gradient is moved last, so it ends up before the top one.
			topGradient.SetAsFirstSibling();

			bottomGradient = UIRect.Create<UIRawImage>(transform);
			bottomGradient.name = "bottomGradient";
			bottomGradient.Texture = CreateBottomGradient();
			bottomGradient.SetAsFirstSibling();

			mainValuesView = UIRect.Create<MainTrainingValuesView>(transform);
			// A newly added value view changes the panel's size, so a relayout is requested to
			// trim and recentre it.
			mainValuesView.ValueViewAddedAction = () => NeedsLayoutChildren = true;
			Controller.MainValuesViewController = mainValuesView.Controller;

			performanceValuesView = UIRect.Create<PerformanceValuesView>(transform);
			Controller.PerformanceValuesViewController = performanceValuesView.Controller;

			timeValuesView = UIRect.Create<TimeValuesView>(transform);
			Controller.TimeValuesViewController = timeValuesView.Controller;

			workoutControlsView = UIRect.Create<WorkoutControlsView>(transform);
			// Each control button calls its controller method directly, with no logic on the
			// screen.
			workoutControlsView.IncreaseResistanceButton.OnClick.AddListener(Controller.IncreaseResistance);
			workoutControlsView.DecreaseResistanceButton.OnClick.AddListener(Controller.DecreaseResistance);
			workoutControlsView.ResetResistanceButton.OnClick.AddListener(Controller.ResetResistance);
			workoutControlsView.SkipIntervalButton.OnClick.AddListener(Controller.SkipInterval);
			workoutControlsView.PauseTrainingButton.OnClick.AddListener(Controller.PauseTraining);

			effortView = UIRect.Create<EffortView>(transform);
			Controller.EffortViewController = effortView.Controller;
			
			intervalProgressViewAnimator = UIRect.Create<WorkoutIntervalProgressViewAnimator>(transform);
			Controller.IntervalProgressViewAnimator = intervalProgressViewAnimator;

			chart = UIRect.Create<WorkoutTrainingPlot>(transform);
			chart.Size = new Vector2(ChartWidth, ChartHeight);
			
			effortPoint = UIRect.Create<UIView>(transform);
			effortPoint.name = "effortPoint";
			effortPoint.BackgroundColor = Colors.Workouts.Black;
			effortPoint.Size = new Vector2(16.0f, 16.0f);
			// A radius far above half the 16 px size rounds the square into a circle.
			effortPoint.SetCornerRadius(float.MaxValue);
			effortPoint.BorderWidth = 3.0f;
			effortPoint.BorderColor = Colors.Workouts.White;
			
			countdownLabel = UIRect.Create<UILabel>(transform, "countdownLabel");
			countdownLabel.Font = Fonts.Workouts.Roboto700;
			countdownLabel.FontSize = 300.0f;
			countdownLabel.FontStyle = FontStyles.Bold;
			countdownLabel.Color = Color.white;
			// Stays hidden until ShowCountdown is first called.
			countdownLabel.Active = false;
		}
		
		/// <summary>
		/// The `as` cast gives null if the base controller is of another type.
		/// </summary>
		public WorkoutTrainingScreenController Controller => controller as WorkoutTrainingScreenController;
		
		protected override BaseTrainingScreenController CreateController()
		{
			return this.AddComponent<WorkoutTrainingScreenController>();
		}

		protected override BaseTrainingCareerPointsView CreateCareerPointsView()
		{
			return UIRect.Create<WorkoutTrainingCareerPointsView>(transform);
		}
		
		protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView()
		{
			return UIRect.Create<LevelUpRenderedTextureModelAnimatorView>(transform);
		}
		
		protected override UIButton CreateMenuButton()
		{
			UIButton button = ButtonFactory.Workouts.Create(transform, string.Empty, Resources.Load<Sprite>(MenuButtonIconPath), ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Square, IconPosition.Left);
			button.name = "menuButton";
			button.Image.Color = Colors.Workouts.Black;
			// Shows the icon at half its native sprite size.
			button.Image.Size = button.Image.NativeSize / 2.0f;
			button.BackgroundColor = Colors.Workouts.White;
			button.Size = new Vector2(48.0f, 48.0f);
			return button;
		}

		public virtual void SetSkipAndPauseEnabled(bool enabled)
		{
			workoutControlsView.SkipIntervalButton.Interactable = enabled;
			workoutControlsView.PauseTrainingButton.Interactable = enabled;
		}

		public virtual void ShowStartTrainingDialog()
		{
			if (startTrainingDialog != null)
			{
				return;
			}

			startTrainingDialog = UIRect.Create<StartTrainingDialog>();
				// Starts training before hiding, and hiding clears the field, so the dialog can be
				// created again later.
				startTrainingDialog.StartAction = () =>
				{
					Controller.StartTraining();
					HideStartTrainingDialog();
				};
			startTrainingDialog.SetPreferredSize();

			ShowDialog(startTrainingDialog);
			// Reports the Prepared state only after the dialog is on screen.
			Controller.SetSignalRTrainingState(TrainingState.Prepared);
		}

		public virtual void HideStartTrainingDialog()
		{
			HideDialog(startTrainingDialog);
			startTrainingDialog = null;
		}

		/// <summary>
		/// Coroutine that shows the localized "go" text and eases its scale from 1.0 to 0.9, then
		/// hides the label. It stops early if the label is destroyed mid-animation.
		/// </summary>
		private IEnumerator ShowStartText()
		{
			countdownLabel.Text = I18n.Training.Get("trainingCountdownGoLabel");

			FloatAnimation floatAnim = new FloatAnimation(0.0f, StartCountdownTextEffectSizeChange, StartCountdownTextEffectDuration);
			while (!floatAnim.IsFinished)
			{
				if (countdownLabel.IsDestroyed())
				{
					yield break;
				}

				LayoutCountdown((float)floatAnim.GetValue());
				yield return null;
			}

			if (countdownLabel.IsDestroyed())
			{
				yield break;
			}

			countdownLabel.Active = false;
		}

		private void LayoutCountdown(float ratio)
		{
			countdownLabel.SetScale(1.0f + ratio);
			// Anchors all four edges at the centre with zero margins, keeping the scaled label
			// centred.
			countdownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
		}

		/// <summary>
		/// Called with the remaining seconds. For 2.4 the label shows "3" and the ratio is 0.4 ×
		/// 0.5 = 0.2, so the scale is 1.2; the digit shrinks toward 1.0 until the next whole
		/// second, then jumps back to 1.5.
		/// </summary>
		public void ShowCountdown(float timeToStart)
		{
			countdownLabel.Active = true;
			countdownLabel.Text = $"{(int)timeToStart + 1}";

			float ratio = (timeToStart - (int)timeToStart) * CountdownTextEffectSizeChange;
			LayoutCountdown(ratio);
			
			// At zero the text first shows "1", because (int)0 + 1 = 1. Each call at or below zero
			// then starts ShowStartText, which replaces the text with "go".
			if (timeToStart <= 0.0f)
			{
				StartCoroutine(ShowStartText());
			}
		}

		public void HideCountdown()
		{
			countdownLabel.Active = false;
		}
		
		/// <summary>
		/// The field is not reset in this class, so after the first call later calls return at
		/// once.
		/// </summary>
		public virtual void ShowTrainingCompleteDialog()
		{
			if (trainingCompleteDialog != null)
			{
				return;
			}
			
			trainingCompleteDialog = UIRect.Create<BaseDialog>();
			trainingCompleteDialog.SetTitle(I18n.Workout.Get("workoutComplete").ToUpper());
			trainingCompleteDialog.SetMessage(I18n.Workout.Get("workoutCompleteDescription"));
			trainingCompleteDialog.SetPreferredSize();
			ShowDialog(trainingCompleteDialog);
		}

		public virtual void ShowTrainingPausedDialog()
		{
			if (trainingPausedDialog != null)
			{
				return;
			}

			trainingPausedDialog = UIRect.Create<TrainingPausedDialog>();
			// Exit closes through the controller. Resume restarts the countdown instead of
			// resuming training directly.
			trainingPausedDialog.ExitAction = () => { Controller.Close(); };
			trainingPausedDialog.ResumeAction = () =>
			{
				Controller.StartCountdown();
				HideTrainingPausedDialog();
			};
			trainingPausedDialog.SetPreferredSize();

			ShowDialog(trainingPausedDialog);
		}

		public virtual void HideTrainingPausedDialog()
		{
			HideDialog(trainingPausedDialog);
			trainingPausedDialog = null;
		}

		public void UpdateChart(WorkoutData workoutOrig, WorkoutData workoutModif, WorkoutEffortPlotData effortData)
		{
			// The first call has no texture yet and generates one at the chart's pixel size. Later
			// calls update that plot in place.
			if (chart.Texture == null)
			{
				chart.Generate(workoutOrig, workoutModif, effortData, ChartWidth, ChartHeight);
				return;
			}
			
			chart.UpdatePlot(workoutOrig, workoutModif, effortData);
		}

		public void UpdatePositionMarker(double time, double value, float animationDuration = 0)
		{
			float x = chart.GetX((float)time);
			float y = chart.GetY((float)value);
			// Chart y grows upward but view positions grow downward, so y is flipped against the
			// chart height. Half the marker size is subtracted so the marker is centred on the
			// point. For example, with chart.Position.y = 500, height 112 and y = 40, the centre
			// is at 572 and the marker's top is at 564.
			Vector2 to = chart.Position + new Vector2(x, chart.Height - y) - effortPoint.Size / 2.0f;

			if (animationDuration <= 0.0f)
			{
				// Stops any running move so it can't pull the marker away from the position set
				// here.
				effortPoint.StopPositionAnimation();
				effortPoint.Position = to;
				return;
			}

			effortPoint.SetPositionAnimated(to, animationDuration, Mathf.Lerp);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Top-right corner, 24 px in from each edge.
			menuButton.Layout(1.0f, 0, 1.0f, 0, 0, MessageInset, MessageInset, 0);
			
			topGradient.Size = new Vector2(Width, 240);
			topGradient.Position = new Vector2(0, 0);

			bottomGradient.Size = new Vector2(Width, 320);
			bottomGradient.Left = 0;
			// Bottom is set to Height, pinning the gradient to the screen's lower edge.
			bottomGradient.Bottom = Height;
			
			chart.Bottom = Height;
			chart.CenterX = Width / 2.0f;

			// Runs after the chart has its final position and before views that are placed
			// relative to it.
			Controller.LayoutPositionMarker();

			mainValuesView.TrimSize();
			mainValuesView.CenterX = Width / 2.0f;
			// Sits 16 px above the chart.
			mainValuesView.Bottom = chart.Top - 16;

			performanceValuesView.Layout(0.0f, 1.0f, 0.0f, 1.0f, 24, 0, 0, 24);
			timeValuesView.Layout(1.0f, 1.0f, 1.0f, 1.0f, 0, 0, 24, 24);

			workoutControlsView.TrimSize();
			workoutControlsView.Layout(1.0f, 0.5f, 1.0f, 0.5f, 0, 0, 24, 0);
			
			effortView.Layout(0.0f, 0.50f, 0.0f, 0.50f, 24, 0, 0, 0);

			intervalProgressViewAnimator.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
			
			// Fills the screen so the centred layout in LayoutCountdown centres the text on
			// screen.
			countdownLabel.Size = Size;

			careerPointsView.Position = new Vector2(12, 12);

			// Only an active instructions view is stretched to the screen.
			if (InstructionsView != null && InstructionsView.Active)
			{
				InstructionsView.Size = Size;
			}
			
			// Runs last because it reads the instructions view and the interval progress position
			// set above.
			LayoutNotificationView();
		}

		protected override void LayoutNotificationView()
		{
			notificationView.CenterX = Width / 2.0f;
			// Below the displayed instruction when there is one, otherwise below the progress
			// bar's default height. Either way a 24 px gap is added.
			notificationView.Top = InstructionsView != null && InstructionsView.InstructionDisplayed
				? InstructionsView.DisplayedInstructionButton + MessageInset
				: intervalProgressViewAnimator.Top + WorkoutIntervalProgressBarView.DefaultSize.y + MessageInset;
		}

		private Texture2D CreateTopGradient()
		{
			return CreateGradient(256, Colors.Workouts.Black0, Colors.Workouts.Black48);
		}

		private Texture2D CreateBottomGradient()
		{
			return CreateGradient(512, Colors.Workouts.Black72, Colors.Workouts.Black0);
		}

		/// <summary>
		/// Builds a 1-pixel-wide texture that is size pixels tall, stretched by the UIRawImage.
		/// SetPixels fills rows from the bottom up, so the first array entry lands on the bottom
		/// edge. Clamp stops the edges from wrapping onto each other when the texture is stretched.
		/// Apply(false, true) uploads without mipmaps and frees the CPU-side pixel copy.
		/// </summary>
		private Texture2D CreateGradient(int size, Color color1, Color color2)
		{
			Color[] pixels = Graphics2DUtils.GetEasedLinearGradient(size, color1, color2, EasingFunction.Ease.EaseInOutSine);
			var texture = new Texture2D(1, size, TextureFormat.RGBA32, false);
			texture.wrapMode = TextureWrapMode.Clamp;
			texture.SetPixels(pixels);
			texture.Apply(false, true);
			return texture;
		}
	}
}
