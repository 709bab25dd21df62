/*
 * Desktop settings view laid out on 225 by 44 grid cells.
 */
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
	public class SettingsViewDesktop : SettingsViewBase
	{
		protected override Vector2 GetGridCellSize()
		{
			return new Vector2(225f, 44f);
		}
	}
}
