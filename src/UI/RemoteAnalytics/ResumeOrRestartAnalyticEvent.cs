/*
 * Records which choice the user made in the continue-or-restart dialog and sends it through a
 * collector created with a zero TimeSpan.
 */
using Sydenor.Backend.AnalyticsNew;
using System;
using System.Threading.Tasks;

namespace Sydenor.UI.RemoteAnalytics
{
	public class ResumeOrRestartAnalyticEvent : IResumeOrRestartAnalyticEvent
	{
		private readonly IAnalyticEventDataCollector eventDataCollector;

		public ResumeOrRestartAnalyticEvent(IAnalyticEventManager analyticEventManager) {
			eventDataCollector = analyticEventManager?.CreateEventDataCollector("continue_or_restart_dialog", TimeSpan.Zero);
		}

		public IResumeOrRestartAnalyticEvent WithUserChoice(IResumeOrRestartAnalyticEvent.ResumeOrRestartChoice resumeOrRestartChoice) {
			// The choice is stored twice, as its integer enum value under user_choice_id and as
			// its name under user_choice_name.
			eventDataCollector.WithParameterValue("user_choice_id", (int?)resumeOrRestartChoice)
				.WithParameterValue("user_choice_name", resumeOrRestartChoice.ToString());
			return this;
		}

		public async Task SendAsync() {
			await eventDataCollector.SendAsync();
		}
	}
}
