/*
 * Draws the training clock strip: a black time pill, an optional blue gap box and an optional lap
 * indicator. Initialize builds all three children. SetTrainingTime and the lap methods toggle them
 * and flag a relayout. LayoutChildren then sizes the strip to the visible parts and positions the
 * time pill between them.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Training
{
	public class TrainingTimeView : UIView
	{
		private const int BackgroundWidth = 280;

		private const int BackgroundHeight = 33;

		private Sydenor.UI.Training.MultiLap.CurrentLapIndicatorView lapIndicatorView;

		private UIView trainingTimeBackground;

		private UILabel trainingTimeLabel;

		private UIView gapBackground;

		private UILabel gapLabel;

		/// <summary>
		/// Caches the last value given to TimeGapActive, so the setter skips relayout when nothing
		/// changes. Both this and gapBackground.Active start false.
		/// </summary>
		private bool timeGapActive;

		private bool TimeGapActive
		{
			get
			{
				return gapBackground.Active;
			}
			set
			{
				if (timeGapActive != value)
				{
					timeGapActive = value;
					gapBackground.Active = value;
					NeedsLayoutChildren = true;
				}
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			Size = new UnityEngine.Vector2(BackgroundWidth, BackgroundHeight);
			gapBackground = UIRect.Create<UIView>(base.transform, "gapBackground");
			gapBackground.Size = new UnityEngine.Vector2(105f, BackgroundHeight);
			gapBackground.CornerRadius = new UnityEngine.Vector4(0f, 0f, 16f, 0f);
			gapBackground.BackgroundColor = Colors.Blue;
			gapLabel = Sydenor.UI.Factories.LabelFactory.Create(gapBackground.transform, "+00:00", 16, FontTypeFace.Monospaced);
			gapLabel.name = "gapLabel";
			gapLabel.Size = gapBackground.Size;
			gapLabel.Color = Colors.White;
			gapBackground.Active = false;
			lapIndicatorView = UIRect.Create<Sydenor.UI.Training.MultiLap.CurrentLapIndicatorView>(base.transform);
			lapIndicatorView.Active = false;
			trainingTimeBackground = UIRect.Create<UIView>(base.transform, "trainingTimeBackground");
			trainingTimeBackground.Size = new UnityEngine.Vector2(100f, BackgroundHeight);
			trainingTimeBackground.CornerRadius = new UnityEngine.Vector4(0f, 0f, 16f, 16f);
			trainingTimeBackground.BackgroundColor = Colors.Black;
			trainingTimeLabel = Sydenor.UI.Factories.LabelFactory.Create(trainingTimeBackground.transform, "00:00:00", 16, FontTypeFace.Monospaced);
			trainingTimeLabel.name = "trainingTimeLabel";
			trainingTimeLabel.Size = trainingTimeBackground.Size;
			trainingTimeLabel.Color = Colors.White;
		}

		public void SetTrainingTime(double time, double gap = double.MinValue)
		{
			trainingTimeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style1);
			// double.MinValue is the "no gap" sentinel and the default, so any real gap, including
			// zero or a negative one, shows the gap box.
			TimeGapActive = gap > double.MinValue;
			if (TimeGapActive)
			{
				gapLabel.Text = TimeFormatter.Format(gap, TimeFormat.Style12);
			}
		}

		public void ShowLapIndicator(bool show)
		{
			lapIndicatorView.Active = show;
			// Trimmed before relayout so LayoutChildren uses the indicator's current content
			// width.
			lapIndicatorView.TrimSize();
			NeedsLayoutChildren = true;
		}

		public void SetLapIndicator(int currentLap, int totalLaps)
		{
			ShowLapIndicator(show: true);
			lapIndicatorView.Set(currentLap, totalLaps);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// Each optional part adds its width minus 10, so it overlaps the time pill. For
			// example, the 100 pill plus a 60-wide lap indicator plus the 105 gap box gives 100 +
			// 50 + 95 = 245.
			Width = trainingTimeBackground.Width + (lapIndicatorView.Active ? (lapIndicatorView.Width - 10f) : 0f) + (TimeGapActive ? (gapBackground.Width - 10f) : 0f);
			trainingTimeLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
			if (TimeGapActive)
			{
				gapBackground.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, 0f, 0f);
				gapLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 20f, 0f, 0f, 0f);
			}
			if (lapIndicatorView.Active)
			{
				lapIndicatorView.Layout(0f, 0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f);
			}
			// With both extras shown or both hidden, the time pill sits centred.
			if (TimeGapActive == lapIndicatorView.Active)
			{
				trainingTimeBackground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
			}
			else
			{
				// With only the gap shown, the pill anchors left, leaving the right side for the
				// gap box. With only the lap indicator shown, it anchors right.
				float anchorX = (!TimeGapActive) ? 1f : 0f;
				trainingTimeBackground.Layout(anchorX, 0.5f, anchorX, 0.5f, 0f, 0f, 0f, 0f);
			}
		}
	}
}
