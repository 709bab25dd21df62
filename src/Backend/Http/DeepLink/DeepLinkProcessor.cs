/*
 * Turns incoming deep-link strings into messages. Links from the receiver's event, and the last
 * link it stored before construction, become the pending URI when the resolver supports them.
 * ProcessDeepLink resolves a URI into an IDeepLinkMessage, publishes it on the UI thread and
 * reports an analytics event. A pending link stays until it is processed or discarded. Dispose
 * detaches from the receiver.
 */
using System;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Http.DeepLink.Resolver;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http.DeepLink
{
	public class DeepLinkProcessor : IDeepLinkProcessor, IDisposable
	{
		const string EventName      = "deeplink_open_event";
		const string GaUuId         = "uuid";
		const string GaUrl          = "url";
		
		private readonly IAnalyticEventDataCollector      eventDataCollector;
		private readonly IEventAggregator           messenger;
		private readonly IDeepLinkReceiver          receiver;
		private readonly IDeepLinkResolver          resolver;

		public DeepLinkProcessor (IDeepLinkReceiver receiver, IDeepLinkResolver resolver,
		                          IEventAggregator messenger, IAnalyticEventManager analyticEventManager)
		{
			this.messenger = messenger 		                              ?? throw new ArgumentNullException(nameof(messenger));
			this.receiver  = receiver ?? throw new ArgumentNullException(nameof(receiver));
			this.resolver  = resolver ?? throw new ArgumentException(nameof(resolver));

			this.receiver.DeepLinkReceived += DeepLinkReceived;

			// A link the receiver got before this processor existed is adopted only if it parses
			// as an absolute URI and the resolver supports it; otherwise nothing is pending.
			if (Uri.TryCreate(this.receiver.LastReceivedDeepLink, UriKind.Absolute, out var link))
			{
				if (resolver.IsSupportedDeepLink(link))
				{
					this.PendingDeepLink = link;
				}
			}
			
			eventDataCollector              = (analyticEventManager ?? throw new ArgumentNullException(nameof(analyticEventManager)))
			                                  .CreateEventDataCollector(EventName) 
			                                                          ?? throw new ArgumentNullException(nameof(analyticEventManager));
		}

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		public bool HasPendingDeepLink => this.PendingDeepLink != null;
		public Uri PendingDeepLink {get; private set;}

		public event Action<Uri> ExternalDeepLinkReceived;

		public void DiscardPendingDeepLink()
		{
			this.PendingDeepLink = null;
		}

		/// <summary>
		/// Returns true only when resolving, publishing and the analytics step all finish without
		/// throwing. An exception from the analytics step, after the message was already published,
		/// still yields false.
		/// </summary>
		public bool ProcessDeepLink(Uri uri)
		{
			try
			{
				IDeepLinkMessage deepLinkMessage = resolver.ResolveDeepLink(uri);
				this.messenger.PublishOnUIThread(deepLinkMessage);
				SendOpenDeepLinkAnalytics(deepLinkMessage);
				return true;
			}
			catch (ArgumentNullException ex)
			{
				Log.Error(ex, ex.Message);
				return false;
			}
			catch (Exception ex)
			{
				// ArgumentNullException is caught above, so the only silent case here is an
				// ArgumentException whose Source is "IDeepLinkResolver" for a URI with host "FB".
				// Every other exception is logged.
				if (!(ex is ArgumentException) || ex.Source != "IDeepLinkResolver" || uri.Host != "FB")
				{
					Log.Error(ex, ex.Message);
				}

				return false;
			}
			finally
			{
				// This runs on success and failure alike, so a pending link is cleared after one
				// attempt and ProcessPendingDeepLink will not try it again.
				if (uri == this.PendingDeepLink)
				{
					this.DiscardPendingDeepLink();
				}
			}
		}

		public void Dispose()
		{
			this.receiver.DeepLinkReceived -= DeepLinkReceived;
		}

		public bool IsSupportedDeepLink(Uri uri)
		{
			return resolver.IsSupportedDeepLink(uri);
		}

		public bool ProcessPendingDeepLink()
		{
			if (!this.HasPendingDeepLink)
			{
				return false;
			}

			return this.ProcessDeepLink(this.PendingDeepLink);
		}
		
		/// <summary>
		/// Nothing is sent when the message has no UuId. The one collector is shared, so both
		/// parameters are set again on each call before the send is started without being awaited.
		/// </summary>
		private void SendOpenDeepLinkAnalytics(IDeepLinkMessage deepLinkMessage)
		{
			if (string.IsNullOrEmpty(deepLinkMessage.UuId))
			{
				return;
			}
			
		    eventDataCollector.WithParameterValue(GaUuId, deepLinkMessage.UuId);
		    eventDataCollector.WithParameterValue(GaUrl, deepLinkMessage.OriginalUri.ToString());
		    eventDataCollector.SendAsync().AsyncCall(null, null);
		}

		/// <summary>
		/// Unparseable or unsupported strings are dropped silently. A supported one replaces any
		/// earlier pending link before ExternalDeepLinkReceived is raised.
		/// </summary>
		void DeepLinkReceived (string uriString)
		{
			if (Uri.TryCreate (uriString, UriKind.Absolute, out var uri)) {
				if (!resolver.IsSupportedDeepLink(uri)) {
					return;
				}

				this.PendingDeepLink = uri;
				this.ExternalDeepLinkReceived?.Invoke (uri);
			}
		}

	}
}
