/*
 * Shows a single workout interval: its target value, a countdown of the seconds left, two
 * captions, and a thin bar whose fill grows as the interval passes. PrepareSegment stores the
 * interval and its end time and colours the bar from the interval's intensity. It also empties the
 * fill and formats the target. UpdateData is then called with the current workout time to widen
 * the fill and update the countdown, and the view hides itself once the end time has passed.
 * SetTransparent and SetTransparentAnimated set the alpha of three pairs of children: the value
 * labels, the captions and the bar parts.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
	public class WorkoutIntervalProgressBarView : UIRect
	{
		public UnitFormatter WorkoutTargetFormatter;

		protected override void Initialize()
		{
			base.Initialize();
			// The gradient material is static, so the first instance builds it and every instance
			// shares it.
			if (LinearGradientMaterial == null)
			{
				LinearGradientMaterial = new Material(Resources.Load<Shader>("Shaders/UISpecial/LinearGradientGUI"));
				LinearGradientMaterial.color = new Color(1f, 1f, 1f, 0.4f);
			}
			Size = WorkoutIntervalProgressBarView.DefaultSize;
			background = UIRect.Create<UIImage>(base.transform, "Slider Background");
			background.Size = WorkoutIntervalProgressBarView.SliderSizeBackground;
			sliderFill = UIRect.Create<UIImage>(background.transform, "Slider Fill");
			sliderFill.Size = WorkoutIntervalProgressBarView.SliderSize;
			sliderFill.ImageComponent.material = LinearGradientMaterial;
			// The fill's outline is not kept, while the background's outline is stored so
			// PrepareSegment can recolour it for each interval.
			CreateOutline(sliderFill.gameObject, 2);
			sliderBackgroundOutline = CreateOutline(background.gameObject, 1);
			targetValue = LabelFactory.Create(base.transform, 28, Fonts.Workouts.FiraSansCondensed700);
			targetValue.FontStyle = FontStyles.Bold;
			targetValue.Color = Colors.Workouts.White;
			targetValue.name = "targetValue";
			CreateShadow(targetValue, new Vector2(-1f, -2f));
			time = LabelFactory.Create(base.transform, 28, Fonts.Workouts.FiraSansCondensed700);
			time.FontStyle = FontStyles.Bold;
			time.Color = Colors.Workouts.White;
			time.Alignment = TextAnchor.MiddleRight;
			time.name = "time";
			time.Size = new Vector2(100f, 34f);
			CreateShadow(time, new Vector2(-1f, -2f));
			powerLabel = LabelFactory.Create(base.transform, I18n.Workout.Get("power"), 16, Fonts.Workouts.FiraSansCondensed400);
			powerLabel.Color = Colors.Workouts.White;
			powerLabel.name = "powerLabel";
			powerLabel.Size = new Vector2(WorkoutIntervalProgressBarView.DefaultSize.x / 2f, 16f);
			powerLabel.Alignment = TextAnchor.MiddleLeft;
			powerLabel.TrimSize();
			CreateShadow(powerLabel, WorkoutIntervalProgressBarView.defaultShadowEffect);
			endsInLabel = LabelFactory.Create(base.transform, I18n.Workout.Get("intervalEndTime"), 16, Fonts.Workouts.FiraSansCondensed400);
			endsInLabel.Color = Colors.Workouts.White;
			endsInLabel.name = "endsInLabel";
			endsInLabel.Size = new Vector2(WorkoutIntervalProgressBarView.DefaultSize.x / 2f, 16f);
			endsInLabel.Alignment = TextAnchor.MiddleRight;
			endsInLabel.TrimSize();
			CreateShadow(endsInLabel, WorkoutIntervalProgressBarView.defaultShadowEffect);
		}

		private void CreateShadow(UILabel label, Vector2 effect)
		{
			Shadow shadow = label.AddComponent<Shadow>();
			shadow.effectColor = Colors.Workouts.Black48;
			shadow.effectDistance = effect;
		}

		private Outline CreateOutline(GameObject gameObject, int thickness)
		{
			Outline outline = gameObject.AddComponent<Outline>();
			outline.effectColor = Colors.Workouts.White;
			outline.effectDistance = new Vector2(-thickness, -thickness);
			return outline;
		}

		public void PrepareSegment(WorkoutIntervalData interval, WorkoutData workout, float currentModifficatorValue, double startTime)
		{
			this.interval = interval;
			// t is the interval value as a share of the maximum for this workout type; a value of
			// 150 against a maximum of 300 gives 0.5, and the fill colour is read from that point
			// of the power gradient.
			float t = interval.PrimaryValue / WorkoutHelper.GetMaximumIntervalValue(workout.Type);
			sliderFill.Color = Graphics2DUtils.GetLinearGradientColor(Colors.Workouts.PowerGradient, Colors.Workouts.PowerGradientLocations, t);
			// The fill's RGB is taken with alpha 1 and the whole colour is multiplied by 0.76, so
			// the background is darker and also 76% opaque.
			background.Color = new Color(sliderFill.Color.r, sliderFill.Color.g, sliderFill.Color.b) * BackgroundDarken;
			// The outline colour mixes 44% of the fill colour with 56% white.
			sliderBackgroundOutline.effectColor = sliderFill.Color * 0.44f + Colors.Workouts.White * 0.56f;
			// The end time is counted from the startTime the caller passes in, and UpdateData
			// measures the remaining time against it.
			TimeIntervalEnd = startTime + interval.Duration;
			// The fill starts at zero width and is widened only by UpdateData.
			sliderFill.Size = new Vector2(0f, WorkoutIntervalProgressBarView.SliderSize.y);
			UpdateValueChange(currentModifficatorValue);
		}

		public void UpdateValueChange(float currentModifficatorValue)
		{
			// The shown target is the interval value scaled by the current modifier: 200 with a
			// modifier of 1.1 shows 220.
			targetValue.Text = WorkoutTargetFormatter.Format((double)(interval.PrimaryValue * currentModifficatorValue), UnitFormat.Style1);
			targetValue.TrimSize();
		}

		public void SetInterval(WorkoutIntervalData interval)
		{
			this.interval = interval;
		}

		public void PrepareTimer()
		{
			// This shows the full duration before any UpdateData call has run.
			SetTimerText(interval.Duration);
		}

		public void UpdateData(double time)
		{
			// remainingFraction is the fraction of the interval still remaining, from 1 at the start
			// down to 0 at the end. A zero Duration divides by zero here.
			double remainingFraction = (TimeIntervalEnd - time) / interval.Duration;
			if (remainingFraction < 0.0)
			{
				// The animator reads Hidden to tell that this interval has finished.
				Hidden = true;
				return;
			}
			// With a full width of 320 and a quarter of the interval left, the fill is 320 × 0.75
			// = 240 wide.
			sliderFill.Size = new Vector2((float)(WorkoutIntervalProgressBarView.SliderSize.x * (1.0 - remainingFraction)), WorkoutIntervalProgressBarView.SliderSize.y);
			// The cast truncates the seconds, so 12.7 seconds left is shown as 12.
			SetTimerText((int)(TimeIntervalEnd - time));
		}

		private void SetTimerText(float secondsLeft)
		{
			this.time.Text = TimeFormatter.Format(secondsLeft, TimeFormat.Style15);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			sliderFill.Layout(0f, 0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f);
			background.Layout(0f, 0f, 0f, 0f, 0f, 24f, 0f, 0f);
			// Labels are trimmed before Layout so their size matches their current text.
			targetValue.TrimSize();
			targetValue.Layout(0f, 0f, 0f, 0f, 0f, 40f, 0f, 0f);
			time.Layout(1f, 0f, 1f, 0f, 0f, 39f, 0f, 0f);
			powerLabel.TrimSize();
			powerLabel.Layout(0f, 1f, 0f, 1f, 0f, 0f, 0f, 0f);
			endsInLabel.TrimSize();
			endsInLabel.Layout(1f, 1f, 1f, 1f, 0f, 0f, 0f, 0f);
		}

		public void SetTransparentAnimated(float alpha, float labelAlpha, float sliderAlpha)
		{
			// Each pair is checked through one member only, on the assumption that both members
			// always carry the same alpha.
			if (time.Alpha != alpha)
			{
				time.SetAlphaAnimated(alpha, 1f, null);
				targetValue.SetAlphaAnimated(alpha, 1f, null);
			}
			if (powerLabel.Alpha != labelAlpha)
			{
				powerLabel.SetAlphaAnimated(labelAlpha, 1f, null);
				endsInLabel.SetAlphaAnimated(labelAlpha, 1f, null);
			}
			if (sliderFill.Alpha != sliderAlpha)
			{
				sliderFill.SetAlphaAnimated(sliderAlpha, 1f, null);
				background.SetAlphaAnimated(sliderAlpha, 1f, null);
			}
		}

		public void SetTransparent(float alpha, float labelAlpha, float sliderAlpha)
		{
			if (time.Alpha != alpha)
			{
				time.Alpha = alpha;
				targetValue.Alpha = alpha;
			}
			if (powerLabel.Alpha != labelAlpha)
			{
				powerLabel.Alpha = labelAlpha;
				endsInLabel.Alpha = labelAlpha;
			}
			if (sliderFill.Alpha != sliderAlpha)
			{
				sliderFill.Alpha = sliderAlpha;
				background.Alpha = sliderAlpha;
			}
		}

		public static readonly Vector2 DefaultSize = new Vector2(320f, 88f);

		public static readonly Vector2 SliderSize = new Vector2(320f, 8f);

		public static readonly Vector2 SliderSizeBackground = new Vector2(320f, 6f);

		private const float BackgroundDarken = 0.76f;

		private static Material LinearGradientMaterial;

		private WorkoutIntervalData interval;

		private double TimeIntervalEnd;

		private UIImage sliderFill;

		private UIImage background;

		private UILabel targetValue;

		private UILabel time;

		private UILabel powerLabel;

		private UILabel endsInLabel;

		private Outline sliderBackgroundOutline;

		private static Vector2 defaultShadowEffect = new Vector2(-1f, -1f);
	}
}
