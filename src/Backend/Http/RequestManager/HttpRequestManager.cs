/*
 * Owns a fixed set of named request queues, each with its own HttpClient and concurrency limit,
 * and routes operations to them. Plain operations go to the plain queue for their id. Auth
 * operations first get an OAuth token container, the user-operation cancellation token and a
 * language header. They then go to the auth queue with the same id, falling back to the plain one.
 * The language comes from app settings loaded at construction and replaced whenever an
 * AppSettingsChangedMessage arrives.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http.RequestManager
{
	[UsedImplicitly]
	public class HttpRequestManager : EventAggregatorSubscriber
		, IHandle<AppSettingsChangedMessage>
	{
		public HttpRequestManager(IHttpClientFactory factory, IOAuthTokenProvider oAuthTokenProvider,
			ICancellationTokenProvider cancellationTokenProvider, AppSettingsManager appSettingsManager = null) : base(
			null, true)
		{
			queues = new Dictionary<QueueId, HttpRequestQueue>();
			authQueues = new Dictionary<QueueId, HttpRequestQueue>();
			this.oAuthTokenProvider = oAuthTokenProvider;
			this.cancellationTokenProvider = cancellationTokenProvider;
			// Each queue gets its own client, and the number is passed as that queue's concurrent
			// request limit. int.MaxValue leaves Main effectively unbounded.
			AddQueue(QueueId.Main, int.MaxValue, factory.CreateWithUA());
			AddQueue(QueueId.Videos, 2, factory.CreateWithUA());
			AddQueue(QueueId.Jerseys, 10, factory.CreateWithUA());
			AddQueue(QueueId.Models, 10, factory.CreateWithUA());
			AddQueue(QueueId.Panoramas, 10, factory.CreateWithUA());
			AddQueue(QueueId.ServiceRequests, 5, factory.CreateWithUA());
			AddQueue(QueueId.NetworkChecking, 1, factory.CreateWithUA());
			AddAuthQueue(QueueId.Main, int.MaxValue, factory.CreateWithUA());
			AddAuthQueue(QueueId.ServiceRequests, 5, factory.CreateWithUA());
			AddAuthQueue(QueueId.Activities, 5, factory.CreateWithUA());
			// Without a settings manager, appSettings stays null and a null language is passed
			// until a settings message arrives.
			if (appSettingsManager != null)
				this.appSettings = appSettingsManager?.Load();
		}

		public async Task<HttpResponseMessage> AddOperation(IAuthApiGatewayOperation operation, QueueId queueId)
		{
			// The user-operation token is set before AddOperationInternal sets the general
			// operation token. For operations built on BaseHttpApiOperation, the first non-None
			// token wins, so the user token is the one kept.
			CancellationToken ct = this.cancellationTokenProvider.GetUserOperationToken();
			operation.GetAuthHttpOperation(oAuthTokenProvider.GetTokenContainer(ct));
			operation.SetCancellationToken(ct);
			operation.SetLangHeader(appSettings?.Lang);
			HttpRequestQueue authQueue = GetAuthQueue(queueId);
			// With no auth queue for the id, the operation falls back to the plain queue. For
			// example, Videos has no auth queue, so the plain Videos queue is used. If no plain
			// queue exists either, GetQueue throws ArgumentException.
			if (authQueue == null)
			{
				Log.Warn("Operation {Id} is auth type and it should be added to auth queue", operation.GetRequestId());
			}
			return await AddOperationInternal(operation, queueId, (authQueue != null) ? authQueue : null);
		}

		public virtual Task<HttpResponseMessage> AddOperation(IHttpApiOperation operation, QueueId queueId)
		{
			return AddOperationInternal(operation, queueId, null);
		}

		private Task<HttpResponseMessage> AddOperationInternal(IHttpApiOperation operation, QueueId queueId,
			HttpRequestQueue queue)
		{
			operation.SetCancellationToken(this.cancellationTokenProvider.GetOperationToken());
			return (queue ?? GetQueue(queueId)).AddOperation(operation);
		}

		/// <summary>
		/// Raw request operations skip token setup and auth queues entirely.
		/// </summary>
		public Task<HttpResponseMessage> AddOperation(IHttpRequestOperation operation, QueueId queueId)
		{
			return GetQueue(queueId).AddOperation(operation);
		}

		/// <summary>
		/// Each id may be registered once; a second registration throws.
		/// </summary>
		private void AddQueue(QueueId queueId, int concurrentRequestLimit, HttpClient client)
		{
			if (queues.ContainsKey(queueId))
			{
				throw new global::System.ArgumentException("Download queue " + queueId + " has already been added.",
					"queueId");
			}
			queues.Add(queueId, new HttpRequestQueue(queueId, concurrentRequestLimit, client));
		}

		private void AddAuthQueue(QueueId queueId, int concurrentRequestLimit, HttpClient client)
		{
			if (authQueues.ContainsKey(queueId))
			{
				throw new global::System.ArgumentException(
					"Download queue " + queueId + " has already been added.", "queueId");
			}
			authQueues.Add(queueId, new HttpRequestQueue(queueId, concurrentRequestLimit, client));
		}

		private HttpRequestQueue GetQueue(QueueId queueId)
		{
			if (!queues.ContainsKey(queueId))
			{
				throw new global::System.ArgumentException("Queue " + queueId + " not found.", "queueId");
			}
			return queues[queueId];
		}

		/// <summary>
		/// Returns null when no auth queue exists for the id, instead of throwing like GetQueue.
		/// </summary>
		private HttpRequestQueue GetAuthQueue(QueueId queueId)
		{
			return authQueues.GetValueOrDefault(queueId);
		}

		#region EventListening

		/// <summary>
		/// Null messages or data leave the current settings in place.
		/// </summary>
		void IHandle<AppSettingsChangedMessage>.Handle(AppSettingsChangedMessage message)
		{
			if (message is null)
				return;
			if (message.Data is null)
				return;
			appSettings = message.Data;
		}

		#endregion

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private readonly Dictionary<QueueId, HttpRequestQueue> queues;

		private readonly Dictionary<QueueId, HttpRequestQueue> authQueues;

		private readonly IOAuthTokenProvider oAuthTokenProvider;

		private readonly ICancellationTokenProvider cancellationTokenProvider;

		#region SettingsData

		private AppSettingsData appSettings;

		#endregion
	}
}
