/*
 * Mobile settings view using wider 350 by 44 grid cells.
 */
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
	public class SettingsViewMobile : SettingsViewBase
	{
		protected override Vector2 GetGridCellSize()
		{
			return new Vector2(350f, 44f);
		}
	}
}
