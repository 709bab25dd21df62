/*
 * A notice with a colored icon, text and an optional action button. Set picks the icon and color
 * by type and enables the button only for non-empty button text. Show hands the view to the
 * scene's WorkoutFlashMessagesController and, only when no button is active, schedules Hide after
 * six seconds, so a message with a button stays until it is clicked or hidden. TrimSize sizes the
 * view to its content, wrapping text once the 757 maximum would be exceeded; the controller calls
 * it when showing.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.FlashMessage
{
	public class WorkoutFlashMessage : UIView
	{
		private const string InfoIconPath = "Images/Workouts/Icons/icon-info";
		private const string WarningIconPath = "Images/Workouts/Icons/icon-warning";
		private const string ErrorIconPath = "Images/Workouts/Icons/icon-error";
		
		private const int DefaultHeight = 72;
		private const int MaxWidth = 757;
		private const int TextLeftOffset = 72;
		private const int TextRightOffset = 24;
		private const int Spacing = 16;
		private const int ButtonHeight = 40;
		private static readonly TimeSpan HideTimeout = TimeSpan.FromSeconds(6);
		private UIImage icon;
		private UILabel label;
		private UIButton button;
		private Color InfoColor => Colors.Workouts.Malachite;
		private Color WarningColor => Colors.Workouts.Jonquil;
		private Color ErrorColor => Colors.Workouts.ImperialRed;
		public UIButton Button => button;

		protected override void Initialize()
		{
			base.Initialize();
			BackgroundColor = Colors.Workouts.White;
			SetCornerRadius(8);
			icon = Create<UIImage>(transform);
			icon.name = "icon";
			label = LabelFactory.Create(transform, 20, Fonts.Workouts.Roboto500);
			label.name = "label";
			label.Color = Colors.Workouts.Black;
			button = ButtonFactory.Workouts.Create(transform, string.Empty, null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
			button.Height = ButtonHeight;
			button.LeftInset = Spacing;
			button.RightInset = Spacing;
			button.Label.FontSize = 16;
			button.Label.Font = Fonts.Workouts.Roboto700;
			button.name = "button";
			// The button starts hidden; only SetButton activates it, which also decides whether
			// Show auto-hides.
			button.Active = false;
		}

		public void Set(FlashMessageType messageType, string text, string buttonText = null, Action buttonClickAction = null)
		{
			SetIcon(messageType);
			label.Text = text;
			// Null or empty button text leaves the button inactive and the click action unused.
			if (!string.IsNullOrEmpty(buttonText))
				SetButton(buttonText, messageType, buttonClickAction);
		}

		public void Show()
		{
			// A WorkoutFlashMessagesController must exist in the scene, because its result is used
			// without a check.
			FindObjectOfType<WorkoutFlashMessagesController>().ShowFlashMessage(this);
			if (!button.Active)
				Invoke("Hide", (float) HideTimeout.TotalSeconds);
		}

		public void Hide()
		{
			FindObjectOfType<WorkoutFlashMessagesController>().HideFlashMessage(this);
		}

		private void SetButton(string buttonLabelText, FlashMessageType messageType, Action buttonClickAction)
		{
			button.Active = true;
			button.Label.Text = buttonLabelText;
			button.Label.Color =
				messageType == FlashMessageType.Error ? Colors.Workouts.White : Colors.Workouts.Black;
			button.BackgroundColor = GetBackgroundColor(messageType);
			// A click runs the caller's action, if one was given, and then hides the message.
			button.OnClick.AddListener(() =>
			{
				buttonClickAction?.Invoke();
				Hide();
			});
		}

		private void SetIcon(FlashMessageType messageType)
		{
			switch (messageType)
			{
				case FlashMessageType.Info:
					icon.Sprite = Resources.Load<Sprite>(InfoIconPath);
					icon.Color = InfoColor;
					break;
				case FlashMessageType.Warning:
					icon.Sprite = Resources.Load<Sprite>(WarningIconPath);
					icon.Color = WarningColor;
					break;
				case FlashMessageType.Error:
					icon.Sprite = Resources.Load<Sprite>(ErrorIconPath);
					icon.Color = ErrorColor;
					break;
			}

			// The icon is drawn at half its sprite's native size.
			icon.Size = icon.NativeSize / 2;
		}

		private Color GetBackgroundColor(FlashMessageType messageType)
		{
			switch (messageType)
			{
				case FlashMessageType.Info:
					return InfoColor;
				case FlashMessageType.Warning:
					return WarningColor;
				case FlashMessageType.Error:
					return ErrorColor;
				default:
					return Colors.Workouts.Black;
			}
		}

		/// <summary>
		/// Content width is 72 plus the label width, then 24 more without a button, or 32 plus the
		/// button width with one. A 400-wide label and no button give 496.
		/// </summary>
		private float GetWidth()
		{
			float width = 0;
			width += TextLeftOffset;
			width += label.Width;
			if (button.Active == false)
				return width + TextRightOffset;
			width += 32;
			width += button.Width;
			return width;
		}

		private void ResizeToFitMaxWidth(float spaceForText)
		{
			label.TrimSize(spaceForText);
			Size = new Vector2(MaxWidth, label.Height + Spacing * 2);
		}

		/// <summary>
		/// Button and label are first set to their preferred sizes so GetWidth measures the
		/// content. Over 757, the text wraps into the width left after the offset, two spacings and
		/// the button, and the height becomes the label height plus 16 above and below. A 120-wide
		/// button leaves 757-104-120=533 for text. Otherwise the height stays at 72.
		/// </summary>
		public void TrimSize()
		{
			if (button.Active)
				button.SetPreferredWidth();
			label.TrimSize();
			var width = GetWidth();
			if (width > MaxWidth)
			{
				ResizeToFitMaxWidth(MaxWidth - (TextLeftOffset + Spacing * 2) - button.Width);
				return;
			}

			Size = new Vector2(width, DefaultHeight);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// Icon and label are anchored to the vertical middle of the left edge, at 16 and 72;
			// the button follows the label with a 16 gap.
			icon.Layout(0, 0.5f, 0f, 0.5f, Spacing, 0.0f, 0f, 0f);
			label.Layout(0, 0.5f, 0f, 0.5f, TextLeftOffset, 0.0f, 0f, 0f);
			button.CenterY = label.CenterY;
			button.Left = label.Right + Spacing;
		}
	}
}
