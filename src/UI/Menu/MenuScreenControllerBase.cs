/*
 * Menu controller base adding static Bt and Volume entry points that forward directly to
 * TgManager.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.Backend.LorvaVo;


namespace Sydenor.UI.Menu
{
	public class MenuScreenControllerBase : AppScreenController
	{
		public static void Bt()
		{
			TgManager.Bt();
		}

		public static void Volume()
		{
			TgManager.Volume();
		}
	}
}
