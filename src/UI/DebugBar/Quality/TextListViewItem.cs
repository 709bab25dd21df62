/*
 * A list row with a name label on the left and a smaller value label on the right, both centred
 * vertically. SetValue replaces the right-hand text and lays the row out again.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;

namespace Sydenor.UI.DebugBar.Quality
{
	/// <summary>
	/// </summary>
	public class TextListViewItem : UIListViewItem
	{
		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		UILabel nameLabel;

		UILabel valueLabel;

		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			this.nameLabel = LabelFactory.Create(this.transform, 25, FontTypeFace.Proportional);
			this.nameLabel.name = "nameLabel";
			this.nameLabel.Color = Colors.White;
			this.nameLabel.Alignment = TextAnchor.MiddleLeft;
			this.nameLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

			// The value label uses size 16 text and keeps the factory's default alignment and
			// overflow.
			this.valueLabel = LabelFactory.Create(this.transform, 16, FontTypeFace.Proportional);
		}

		/// <summary>
		/// Sets the name.
		/// </summary>
		/// <param name="name">Name.</param>
		public void SetName(string name)
		{
			nameLabel.Text = name;
			nameLabel.TrimSize();
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetValue(string value)
		{
			this.valueLabel.Text = value;
			this.valueLabel.TrimSize();

			// Trimming changes the value label's size, so the row is laid out again at once to
			// keep the label right-aligned.
			LayoutChildren();
		}

		/// <summary>
		/// Lays the children out.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			this.nameLabel.Layout(
				0.0f, 0.5f, 0.0f, 0.5f,
				20, 0, 0, 0);

			// The value label is anchored at the right edge and middle, with a 30-unit inset on
			// the right.
			this.valueLabel.Layout(
				1.0f, 0.5f, 1.0f, 0.5f,
				0, 0, 30, 0);
		}
	}
}
