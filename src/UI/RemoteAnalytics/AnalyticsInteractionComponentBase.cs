/*
 * Holds one interaction collector per component, created on the first Init and reused by later
 * calls, so subclasses send events from a single object carrying the ids of the latest Init.
 */
using System;
using JetBrains.Annotations;
using Sydenor.UI.RemoteAnalytics.Model;

namespace Sydenor.UI.RemoteAnalytics
{
	public abstract class AnalyticsInteractionComponentBase : AnalyticsComponentBase
	{
		protected IInteractionAnalyticEvent InteractionEventDataCollector { get; set; }

		[NotNull]
		public virtual IInteractionAnalyticEvent Init(string interactionId, string uiId)
		{
			if (string.IsNullOrEmpty(interactionId))
			{
				throw new ArgumentNullException(nameof(interactionId));
			}

			if (string.IsNullOrEmpty(uiId))
			{
				throw new ArgumentNullException(nameof(uiId));
			}

			// A second Init reuses the collector, e.g. Init("buy", "a") then Init("sell", "b")
			// sets uid b and button App_CTA_sell on the same object.
			if (InteractionEventDataCollector == null)
			{
				InteractionEventDataCollector = GetInteractionAnalyticCollector(uiId);
			}
			else
			{
				InteractionEventDataCollector.WithUid(uiId);
			}

			InteractionEventDataCollector.WithButton(AnalyticPrefixCta + interactionId);

			return InteractionEventDataCollector;
		}

		[NotNull]
		public IInteractionAnalyticEvent Init(AnalyticsComponentButtonId analyticsId)
		{
			if (analyticsId == null)
			{
				throw new ArgumentNullException(nameof(analyticsId));
			}

			return Init(analyticsId.InteractionId, analyticsId.UiId);
		}
	}
}
