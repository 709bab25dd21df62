using System;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;

namespace Sydenor.UI.DebugBar.Cache
{
	/// <summary>
	/// </summary>
	internal class CacheListViewItem : UIListViewItem
	{
		//===============================================================================
		// - EVENTS
		//===============================================================================

		/// <summary>
		/// Gets or sets the clear button clicked.
		/// </summary>
		/// <value>The clear button clicked.</value>
		public System.Action ClearButtonClicked { get; set; }

		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		UILabel nameLabel;

		UIButton clearButton;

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

			// Button text is fixed; each row differs only by name and handler.
			clearButton = ButtonFactory.CreateOrange(this.transform, null);
			clearButton.OnClick.AddListener(this.OnRightButtonClicked);
			clearButton.Text = "Clear cache";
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
		/// Lays the children out.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			this.nameLabel.Layout(
				0.0f, 0.5f, 0.0f, 0.5f,
				20, 0, 0, 0);

			// Button pinned to the right edge with a 20 inset, vertically centred.
			this.clearButton.Layout(
				1.0f, 0.5f, 1.0f, 0.5f,
				0, 0, 20, 0);
		}

		void OnRightButtonClicked()
		{
			// No-op when no handler is assigned.
			ClearButtonClicked?.Invoke();
		}
	}
}
