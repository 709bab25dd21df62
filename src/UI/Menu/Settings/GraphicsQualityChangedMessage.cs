/*
 * Message object carrying one graphics quality value, fixed at construction.
 */
namespace Sydenor.UI.Menu.Settings
{
	public class GraphicsQualityChangedMessage
	{
		public int GraphicsQuality { get; private set; }

		public GraphicsQualityChangedMessage(int quality)
		{
			GraphicsQuality = quality;
		}
	}
}
