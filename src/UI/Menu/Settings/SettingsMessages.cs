/*
 * Messages published when the UI scale or video quality changes, carrying the new value and, for
 * video, whether auto quality is on.
 */
namespace Sydenor.UI.Menu.Settings
{
	public class UIScaleChangedMessage
	{
		public float Scale;

		public UIScaleChangedMessage(float scale)
		{
			Scale = scale;
		}
	}
	public class VideoQualityChangedMessage
	{
		public int VideoQuality { get; private set; }

		public bool Auto { get; private set; }

		public VideoQualityChangedMessage(int quality, bool auto)
		{
			VideoQuality = quality;
			Auto = auto;
		}
	}
}
