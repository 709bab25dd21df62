using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.DebugBar.Quality
{
	/// <summary>
	/// </summary>
	public class QualityScreenDesktop : QualityScreenBase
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
			// Parented to this screen so the title lays out inside it.
			return UIRect.Create<TitleViewDesktop>(this.transform);
		}
	}
}
