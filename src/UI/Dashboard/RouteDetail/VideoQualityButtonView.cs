/*
 * Round quality-choice button showing a large abbreviation and a smaller quality name inside it,
 * with a gray caption underneath. Each layout pass sizes the view to 90x145 and places the caption
 * LabelOffset below the button; clicks are forwarded to ButtonClickAction.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RouteDetail
{
	public class VideoQualityButtonView : UIView
	{
		private const int LabelOffset = 15;
		
		public Action ButtonClickAction { get; set; }
		public UIButton Button { get; private set; }

		private UILabel label;
		private UILabel AbbreviationLabel;
		private UILabel quality;

		
	 	protected override void Initialize()
		{
			base.Initialize();
			
			Button = ButtonFactory.CreateWhite(transform, null, null, ButtonSize.Large, ButtonStyle.Round);
			Button.OnClick.AddListener(() => ButtonClickAction?.Invoke());
			
			label = LabelFactory.Create(transform, 16);
			label.name = "label";
			label.Color = Colors.LightGray;
			label.Alignment = TextAnchor.UpperCenter;

			AbbreviationLabel = LabelFactory.Create(Button.transform, 16);
			AbbreviationLabel.name = "AbbreviationLabel";
			AbbreviationLabel.Color = Colors.Black;
			AbbreviationLabel.Alignment = TextAnchor.UpperCenter;
			AbbreviationLabel.FontSize = 30;
			
			quality = LabelFactory.Create(Button.transform, 16);
			quality.name = "quality";
			quality.Color = Colors.Black;
			quality.Alignment = TextAnchor.UpperCenter;
			
		}

		protected override void LayoutChildren()
		{
			
			base.LayoutChildren();
			// Fixed size is reapplied on every layout; the caption gets the height left under the
			// button, so a 90-high button leaves 145 - 90 - 15 = 40.
			Size = new Vector2(90, 145);
			
			Button.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
			label.Width = Button.Width;
			label.Height = Height - Button.Height - LabelOffset;
			Vector2 pos = label.Position;
			// The caption is positioned from the button's position and height, so it moves with
			// the button.
			pos.y = Button.Position.y + Button.Height + LabelOffset;
			pos.x = Button.Position.x;
			label.Position = pos;

			AbbreviationLabel.Width = Button.Width;
			quality.Width = Button.Width;
			

			AbbreviationLabel.Layout(0.5f, 0.65f, 0.5f, 1f, 0f, 0, 0, 0);
			quality.Layout(0.5f, 0.6f, 0.5f, 0f, 0f, 0, 0, 0);
		}

		public void SetButtonIcon(Sprite icon)
		{
			Button.Image.Color = Colors.Black;
			Button.Icon = icon;
			// The icon is tinted black and drawn at half its native size.
			Button.Image.Size = Button.Image.NativeSize / 2;
		}
		
		
		public string Abbreviation
		{
			get => AbbreviationLabel.Text;
			set {
				AbbreviationLabel.Text = value;
				// Resized to fit the new text, as the font size setter does after a change.
				AbbreviationLabel.TrimSize();
			}
		}
		public float AbbreviationFontSize
		{
			get => AbbreviationLabel.FontSize;
			set{
				AbbreviationLabel.FontSize = value;
				AbbreviationLabel.TrimSize();
			}
		}
		

		public void SetQuality(string name)
		{
			quality.Text = name;
			// The quality label is resized to fit its new text.
			quality.TrimSize();
		}
		
		public void SetButtonLabel(string label)
		{
			this.label.Text = label;
		}
	}
}
