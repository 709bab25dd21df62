using System;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;

namespace Sydenor.UI.DebugBar.Quality
{
	/// <summary>
	/// </summary>
	public class SwitchListViewItem : UIListViewItem
	{
		//===============================================================================
		// - EVENTS
		//===============================================================================

		/// <summary>
		/// Gets or sets the switch value changed.
		/// </summary>
		/// <value>The switch value changed.</value>
		public Action<bool> SwitchValueChanged { get; set; }

		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		UILabel nameLabel;

		/// <summary>
		/// The switch's change event forwards to SwitchValueChanged for both user taps and SetValue
		/// calls.
		/// </summary>
		UISwitch valueSwitch;

		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			// Label fixed at size 25, left-aligned and allowed to overflow horizontally so long
			// names are not wrapped.
			this.nameLabel = LabelFactory.Create(this.transform, 25, FontTypeFace.Proportional);
			this.nameLabel.name = "nameLabel";
			this.nameLabel.Color = Colors.White;
			this.nameLabel.Alignment = TextAnchor.MiddleLeft;
			this.nameLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

			this.valueSwitch = ToggleFactory.CreateSwitch(this.transform);
			this.valueSwitch.OnValueChanged.AddListener(this.OnSwitchValueChanged);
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
		public void SetValue(bool value)
		{
			// Setting IsOn can raise OnValueChanged, so UpdateUI may call back into the controller
			// with the current value.
			this.valueSwitch.IsOn = value;
		}

		/// <summary>
		/// Lays the children out.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Name pinned to the left edge with a 20 inset, vertically centred.
			this.nameLabel.Layout(
				0.0f, 0.5f, 0.0f, 0.5f,
				20, 0, 0, 0);

			// Switch pinned to the right edge with a 20 inset, vertically centred.
			this.valueSwitch.Layout(
				1.0f, 0.5f, 1.0f, 0.5f,
				0, 0, 20, 0);
		}

		void OnSwitchValueChanged(bool value)
		{
			// No-op when no handler is assigned.
			SwitchValueChanged?.Invoke(value);
		}
	}
}
