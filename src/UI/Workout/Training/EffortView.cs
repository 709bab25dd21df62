/*
 * Draws a vertical effort gauge: a white bar with a thin colored centre line, a translucent fill
 * below it, and a label that slides up or down to show actual effort against target. UpdateEffort
 * turns the ratio into a label height, and SetCurrentIntervalColor tints the bar and fades the
 * view in. The companion EffortViewController drives both calls.
 */
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
	public class EffortView : UIRect
	{
		#region Constants

		/// <summary>
		/// Ratios are clamped to this range for positioning only; 1.2 maps to the top of the bar
		/// and 0.8 to the bottom.
		/// </summary>
		public const float EffortMax = 1.2f;
		public const float EffortMin = 0.8f;

		private const float ViewWidth = 40;
		private const float ViewHeight = 320;

		#endregion
		
		#region Properties

		public EffortViewController Controller { get; private set; }

		#endregion
		
		#region Fields

		private UIImage background;
		private UIImage foregroundTop;
		private UIImage foregroundBottom;
		private EffortViewLabel effortLabel;

		#endregion
		
		#region Init

		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<EffortViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			background = Create<UIImage>(transform);
			background.Size = new Vector2(ViewWidth, ViewHeight);
			background.Color = Colors.Workouts.White;
			background.name = "background";

			foregroundTop = Create<UIImage>(background.transform);
			foregroundTop.Size = new Vector2(ViewWidth, 2);
			foregroundTop.name = "foregroundTop";

			foregroundBottom = Create<UIImage>(background.transform);
			foregroundBottom.Size = new Vector2(ViewWidth, ViewHeight / 2);
			foregroundBottom.name = "foregroundBottom";

			effortLabel = Create<EffortViewLabel>(transform);
			effortLabel.Position = new Vector2(22, 0);
			effortLabel.name = "effortLabel";

			Size = background.Size;
			// The view starts invisible and is faded in by the first SetCurrentIntervalColor call.
			Alpha = 0;

			// A ratio of 1 puts the label at the vertical centre, level with the centre line.
			UpdateEffort(1, 1);
		}
		
		#endregion
		
		#region Public methods

		public void SetCurrentIntervalColor(Color color)
		{
			var foregroundTopColor = color;
			var foregroundBottomColor = color;

			// The line above keeps full opacity; the fill below the centre is drawn at 24%
			// opacity.
			foregroundBottomColor.a = .24f;
			
			foregroundTop.Color = foregroundTopColor;
			foregroundBottom.Color = foregroundBottomColor;

			if (Alpha == 0)
			{
				SetAlphaAnimated(1, .5f);
			}
		}

		public void UpdateEffort(float target, float actual)
		{
			// The label shows the unclamped ratio, so it can read beyond the 0.8–1.2 range the
			// position allows.
			var value = actual / target;
			effortLabel.SetEffort(value);
			effortLabel.TrimSize();

			value = Mathf.Clamp(value, EffortMin, EffortMax);

			var diff = EffortMax - EffortMin;
			// Maps the ratio to a pixel offset from the centre. For example, 1.1 gives (0.1 / 0.4)
			// * 160 = 40, so pos = 160 - 40 = 120, which is above the centre. A ratio of 0.8 gives
			// 320, the bottom.
			var offsetCenterValue = (value - 1) / diff * ViewHeight / 2;
			var pos = ViewHeight / 2 - offsetCenterValue;
			var currentPos = effortLabel.Position;
			effortLabel.SetPositionAnimated(new Vector2(currentPos.x, pos), 1.5f, Mathf.Lerp);
		}
		
		#endregion
		
		#region Layout

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// Puts the 2-pixel line at half height, and the fill starts directly under it.
			foregroundTop.Top = ViewHeight / 2;
			foregroundBottom.Top = foregroundTop.Bottom;
		}

		#endregion
	}
}
