/*
 * Menu button with an on/off state; setting IsOn repaints the button background blue when on and
 * white when off.
 */
using PeldaRia.UI;
using UnityEngine;


namespace Sydenor.UI.Menu
{
	public class MenuToggleButtonView : MenuButtonView
	{
		private bool isOn;

		public bool IsOn
		{
			get { return isOn; }
			set
			{
				isOn = value;
				Button.BackgroundColor = isOn ? Colors.Blue : Colors.White;
			}
		}
	}
}
