/*
 * Shows a summary card after a lap: lap progress, the last lap's moving time and, when one is
 * given, the best lap's moving time. Initialize creates every child once. Set fills in the text,
 * toggles which labels are active, fixes the card height and flags a relayout. LayoutChildren
 * reads the active flags that Set left behind. From them it chooses between a lone centered icon
 * and an icon followed by the lap counter, and decides whether to place the best-lap rows.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Training.MultiLap
{
	public class LapCreatedView : UIView
	{
		private const string IconMultilap = "Images/Icons/icon-multilap";

		private UIImage multilapIcon;
		private UILabel currentLapLabel;
		private UILabel totalLapsLabel;
		private UILabel lastLapLabel;
		private UILabel bestLapLabel;
		private UILabel lastLapValueLabel;
		private UILabel bestLapValueLabel;

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Black80;
			SetCornerRadius(16);

			multilapIcon = Create<UIImage>(transform, "multilapIcon");
			multilapIcon.Sprite = Resources.Load<Sprite>(IconMultilap);
			multilapIcon.Size = new Vector2(64, 64);
			multilapIcon.Color = Colors.White;

			currentLapLabel = LabelFactory.Create(transform, 54, Fonts.WorkSansBlack);
			currentLapLabel.name = "currentLapLabel";

			totalLapsLabel = LabelFactory.Create(transform, 40, Fonts.WorkSansBold);
			totalLapsLabel.name = "totalLapsLabel";

			lastLapLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
			lastLapLabel.name = "lastLapLabel";
			lastLapLabel.Text = I18n.Training.Get("lastLapLabel").ToUpper();
			lastLapLabel.Color = Colors.White60;
			lastLapLabel.TrimSize();

			lastLapValueLabel = LabelFactory.Create(transform, 56, Fonts.DriveMonoExtraBold);
			lastLapValueLabel.name = "lastLapValueLabel";
			lastLapValueLabel.Color = Colors.White;

			bestLapLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
			bestLapLabel.name = "bestLapLabel";
			bestLapLabel.Color = Colors.White60;
			bestLapLabel.Text = I18n.Training.Get("bestLapLabel").ToUpper();
			bestLapLabel.TrimSize();

			bestLapValueLabel = LabelFactory.Create(transform, 40, Fonts.DriveMonoExtraBold);
			bestLapValueLabel.name = "bestLapValueLabel";
			bestLapValueLabel.Color = Colors.Yellow;
		}

		public void Set(Sydenor.Backend.Training.Lap lastLap, Sydenor.Backend.Training.Lap bestLap, int currentLap, int totalLaps)
		{
			// The card is 244 tall without a best lap and 336 with one, which leaves room for the
			// best-lap rows that LayoutChildren places at 241 and 274.
			Size = new Vector2(400, (bestLap == null ? 244 : 336));
			// When currentLap equals totalLaps, the counter labels are deactivated, and
			// LayoutChildren then takes its centered-icon branch.
			if (currentLap == totalLaps)
			{
				currentLapLabel.Active = false;
				totalLapsLabel.Active = false;
			}
			else
			{
				currentLapLabel.Text = currentLap.ToString();
				totalLapsLabel.Text = $"/{totalLaps}";
			
				currentLapLabel.TrimSize();
				totalLapsLabel.TrimSize();
			}

			if (bestLap == null)
			{
				bestLapLabel.Active = false;
				bestLapValueLabel.Active = false;
			}
			else
			{
				bestLapLabel.Active = true;
				bestLapValueLabel.Active = true;
				// Best and last times both use TimeFormat.Style3, so the two values read in the
				// same format.
				bestLapValueLabel.Text = TimeFormatter.Format(bestLap.MovingTime, TimeFormat.Style3);
				bestLapValueLabel.TrimSize();
			}
			
			// lastLap is dereferenced without a null check, so callers must pass a lap.
			lastLapValueLabel.Text = TimeFormatter.Format(lastLap.MovingTime, TimeFormat.Style3);
			lastLapValueLabel.TrimSize();
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// If either counter label is inactive, this is handled as the final-lap case.
			if (!currentLapLabel.Active || !totalLapsLabel.Active)
			{
				multilapIcon.Layout(0.5f, 0, 0.5f, 0, 0, 32, 0, 0);
			}
			else
			{
				multilapIcon.Layout(0, 0, 0, 0, 110, 32, 0, 0);
				currentLapLabel.CenterY = multilapIcon.CenterY;
				currentLapLabel.Left = multilapIcon.Right + 24;
				totalLapsLabel.CenterY = multilapIcon.CenterY;
				totalLapsLabel.Left = currentLapLabel.Right + 1;
			}

			// The caption labels are set to the full card width before being laid out, so their
			// own text alignment decides where the words sit.
			lastLapLabel.Width = Width;
			lastLapLabel.Layout(0.5f, 0, 0.5f, 0, 0, 133, 0, 0);
			lastLapValueLabel.Layout(0.5f, 0, 0.5f, 0, 0, 171, 0, 0);

			// The best-lap rows are placed only when Set has activated them; while hidden they
			// keep whatever position they had before.
			if (bestLapLabel.Active && bestLapValueLabel.Active)
			{
				bestLapLabel.Width = Width;
				bestLapLabel.Layout(0.5f, 0, 0.5f, 0, 0, 241, 0, 0);
				bestLapValueLabel.Layout(0.5f, 0, 0.5f, 0, 0, 274, 0, 0);
			}
		}
	}
}
