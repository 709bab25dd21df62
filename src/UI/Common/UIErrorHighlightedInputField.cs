/*
 * An input field that marks an error with a 2-wide border and an error label, both cleared again
 * by any edit of the value. The label's size comes from one of four layout modes, and for the
 * Normal and TrimWidth modes its place comes from ErrorLabelLocation. SetError lays out the
 * children again right away.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Common
{
	public class UIErrorHighlightedInputField : UIInputField
	{
		/// <summary>
		/// Gap kept between the field and a label placed to its left or right.
		/// </summary>
		const int ErrorMessageHorizontalOffset = 15;

		public enum ErrorLocation
		{
			Above,
			Bellow,
			Left,
			Right,
			LeftBottom
		}

		public enum ErrorMessageLayout
		{
			Normal,
			StaticRect,
			DynamicRect,
			TrimWidth
		}

		public ErrorLocation ErrorLabelLocation { get; set; } = ErrorLocation.Bellow;

		public ErrorMessageLayout ErrorMessageLabelLayout { get; set; }

		private Vector2 errorLabelPosition;
		private Vector2 errorLabelSize;

		public UILabel ErrorLabel { get; private set; }
		
		public bool HasError { get; private set; }

		public void SetError(bool error, string text = null)
		{
			// Clearing passes null text, and the label is hidden whenever error is false.
			HasError = error;
			BorderWidth = error ? 2 : 0;
			ErrorLabel.Text = text;
			ErrorLabel.Hidden = !error;
			// DynamicRect layouts then restore their own size; StaticRect labels keep their size
			// and are not cleared here.
			if (ErrorMessageLabelLayout != ErrorMessageLayout.StaticRect)
			{
				ErrorLabel.Size = Vector2.zero;
			}
			LayoutChildren();
		}

		protected override void Initialize()
		{
			base.Initialize();
			ErrorLabel = LabelFactory.Create(transform, 16);
			ErrorLabel.name = "ErrorLabel";
			ErrorLabel.Color = Colors.DarkOrange;
			BorderColor = Colors.Orange;
			// SetError(false) runs only while HasError is set, so edits without a shown error
			// change nothing.
			OnValueChanged.AddListener(_ =>
			{
				if (HasError)
				{
					SetError(false);
				}
			});
			// Starts with the label hidden and no border.
			SetError(false);
		}

		public void SetErrorLabelRectLayout(Vector2 position, Vector2 size, bool dynamic)
		{
			// A dynamic rect has its size and position restored on every layout; a static one is
			// placed only here.
			if (dynamic)
			{
				ErrorMessageLabelLayout = ErrorMessageLayout.DynamicRect;
			}
			else
			{
				ErrorMessageLabelLayout = ErrorMessageLayout.StaticRect;
			}
			ErrorLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			ErrorLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			errorLabelSize = size;
			ErrorLabel.Size = errorLabelSize;
			errorLabelPosition = position;
			ErrorLabel.Position = errorLabelPosition;
			ErrorLabel.Alignment = TextAnchor.UpperLeft;
		}

		public void SetErrorLabelTrimWidthLayout(float width, int fontSize = 16)
		{
			ErrorMessageLabelLayout = ErrorMessageLayout.TrimWidth;
			// Only the width is stored; the label's position still comes from ErrorLabelLocation
			// in LayoutChildren.
			errorLabelSize.x = width;
			ErrorLabel.TrimSize(width);
			ErrorLabel.FontSize = fontSize;
			this.NeedsLayoutChildren = true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Removes every listener on OnValueChanged, including the error-clearing one.
			OnValueChanged.RemoveAllListeners();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			if (ErrorLabel.Active)
			{
				// DynamicRect and StaticRect return inside this switch; Normal and TrimWidth fall
				// through to placement by location.
				switch (ErrorMessageLabelLayout)
				{
					case ErrorMessageLayout.Normal:
						ErrorLabel.TrimSize();
						break;
					case ErrorMessageLayout.TrimWidth:
						//NOTE: assuming location is Above or Bellow
						ErrorLabel.TrimSize(errorLabelSize.x);
						break;
					case ErrorMessageLayout.DynamicRect:
						// Size and position are assigned only when they differ from the stored
						// rect.
						if (!ErrorLabel.Size.Equals(errorLabelSize))
						{
							ErrorLabel.Size = errorLabelSize;
						}

						if (!ErrorLabel.Position.Equals(errorLabelPosition))
						{
							ErrorLabel.Position = errorLabelPosition;
						}
						return;
					case ErrorMessageLayout.StaticRect:
						return;
				}
				switch (ErrorLabelLocation)
				{
					case ErrorLocation.Above:
						ErrorLabel.Layout(.5f, 0, .5f, 1, 0, 0, 0, 0);
						break;
					case ErrorLocation.Bellow:
						ErrorLabel.Layout(.5f, 1, .5f, 0, 0, 0, 0, 0);
						break;
					case ErrorLocation.Right:
						ErrorLabel.Layout(1, .5f, 0, .5f, 0, 0, 0, 0);
						// Moved a further 15 units to the right, away from the field.
						ErrorLabel.Left += ErrorMessageHorizontalOffset;
						break;
					case ErrorLocation.Left:
						ErrorLabel.Layout(0, .5f, 1, .5f, 0, 0, 0, 0);
						// Moved a further 15 units to the left, away from the field.
						ErrorLabel.Right -= ErrorMessageHorizontalOffset;
						break;
					case ErrorLocation.LeftBottom:
						ErrorLabel.Layout(0, 1, 1, 1, 0, 0, 0, 0);
						ErrorLabel.Right -= ErrorMessageHorizontalOffset;
						break;
				}
			}
		}
	}
}
