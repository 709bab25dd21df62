/*
 * Builds a compact blue badge with an icon, a localized lap caption and the current lap over the
 * total. Set writes the two numbers, resizes the whole badge through TrimSize and flags a
 * relayout. LayoutChildren then places the pieces left to right, starting from the icon. The
 * current-lap label always copies the size of the total label, so both numbers share one box
 * width.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;
using TMPro;

namespace Sydenor.UI.Training.MultiLap
{
	public class CurrentLapIndicatorView : UIView
	{
		private const string iconMultilap = "Images/Icons/icon-multilap";

		private UIImage multilapIcon;
		private UILabel lapsLabel;
		private UILabel currentLapLabel;
		private UILabel totalLapsLabel;

		protected override void Initialize()
		{
			base.Initialize();

			CornerRadius = new Vector4(0, 0, 0, 16);
			BackgroundColor = Colors.Blue;

			multilapIcon = Create<UIImage>(transform, "multilapIcon");
			multilapIcon.Sprite = Resources.Load<Sprite>(iconMultilap);
			multilapIcon.Size = new Vector2(24, 24);
			multilapIcon.Color = Colors.White;

			lapsLabel = LabelFactory.Create(transform,  14, Fonts.WorkSansBold);
			lapsLabel.name = "lapsLabel";
			lapsLabel.Text = I18n.Training.Get("lapLabel").ToUpper() + ":";

			currentLapLabel = LabelFactory.Create(transform, 14, Fonts.DriveMonoExtraBold);
			currentLapLabel.Alignment = TextAnchor.MiddleRight;
			currentLapLabel.name = "currentLapLabel";
			
			totalLapsLabel = LabelFactory.Create(transform, 14, Fonts.DriveMonoExtraBold);
			totalLapsLabel.name = "totalLapsLabel";
			totalLapsLabel.Alignment = TextAnchor.MiddleLeft;
		}

		public void Set(int currentLap, int totalLaps)
		{
			currentLapLabel.Text = currentLap.ToString();
			totalLapsLabel.Text = $"/{totalLaps}";
			TrimSize();
			NeedsLayoutChildren = true;
		}

		public void TrimSize()
		{
			lapsLabel.TrimSize();
			totalLapsLabel.TrimSize();
			// currentLapLabel is never trimmed itself. Copying the size of the "/N" label gives it
			// a fixed box, and its right alignment pushes the digit against the slash.
			currentLapLabel.Size = totalLapsLabel.Size;
			// The badge width is the sum of the four children plus 32 of padding. For example,
			// label widths 40, 20 and 20 with a 24 icon give 40+20+20+24+32 = 136.
			float width = lapsLabel.Width + totalLapsLabel.Width + currentLapLabel.Width + multilapIcon.Width + 32;
			Size = new Vector2(width,33);
		}
		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			lapsLabel.TrimSize();
			totalLapsLabel.TrimSize();
			currentLapLabel.Size = totalLapsLabel.Size;
			multilapIcon.Left = 16;
			multilapIcon.CenterY = Height / 2;

			lapsLabel.Left = multilapIcon.Right + 4;
			lapsLabel.CenterY = multilapIcon.CenterY;

			// The -5 makes the current-lap box overlap the caption, pulling the right-aligned
			// number close to the colon.
			currentLapLabel.Left = lapsLabel.Right - 5;
			currentLapLabel.Bottom = lapsLabel.Bottom;

			totalLapsLabel.Left = currentLapLabel.Right + 1;
			totalLapsLabel.Bottom = currentLapLabel.Bottom;
		}
	}
}
