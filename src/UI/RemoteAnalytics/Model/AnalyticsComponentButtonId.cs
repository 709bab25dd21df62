namespace Sydenor.UI.RemoteAnalytics.Model
{
	/// <summary>
	/// Class holding necessary data structure for click analytics from buttons inside UI Lists
	/// </summary>
	public class AnalyticsComponentButtonId
	{
		/// <summary>
		/// Interaction id for the click context.
		/// </summary>
		public string InteractionId { get; }
		
		public string UiId { get; }

		/// <summary>
		/// Creates the ids for click analytics
		/// </summary>
		/// <param name="interactionId">Interaction id for the click context</param>
		/// <param name="uiId">UI element id for the click context</param>
		public AnalyticsComponentButtonId(string interactionId, string uiId) {
			InteractionId = interactionId;
			UiId = uiId;
		}
	}
}
