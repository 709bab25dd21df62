using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar.Memory
{
	/// <summary>
	/// </summary>
	internal class MemoryScreenDesktop : MemoryScreenBase
	{
		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Creates the title.
		/// </summary>
		/// <returns>The title.</returns>
		public override TitleViewBase CreateTitle()
		{
			return UIRect.Create<TitleViewDesktop>(this.transform);
		}
	}
}
