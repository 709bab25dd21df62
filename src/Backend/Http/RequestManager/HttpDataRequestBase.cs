/*
 * Sends one request through the shared HttpRequestManager queue and turns the JSON reply into T
 * with Json.NET. Failures while building, sending, checking status or parsing are logged and
 * return default(T) instead of throwing. Subclasses supply the payload through
 * GetRequestContentBody. For GET and DELETE the payload becomes the query string; for POST and PUT
 * it becomes the body. Subclasses may also override ParseResult.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using NLog;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http.RequestManager
{
	public class HttpDataRequestBase<T>
	{
		public HttpDataRequestBase(HttpMethod httpMethod, Uri apiUri, QueueId requestQueueId, string mediaType = null)
		{
			if (apiUri == null)
			{
				throw new ArgumentNullException("apiUri");
			}
			// POST and PUT need a media type, because their payload is sent as StringContent
			// labelled with it.
			if (httpMethod == HttpMethod.Post || httpMethod == HttpMethod.Put)
			{
				if (string.IsNullOrEmpty(mediaType))
				{
					throw new ArgumentNullException("mediaType", "Required for http Post and Put.");
				}
			}
			// Resolved from the Caliburn IoC container; a null result is rejected.
			this.requestManager = IoC.Get<HttpRequestManager>(null);
			if (this.requestManager == null)
			{
				throw new ArgumentNullException("requestManager");
			}
			this.httpMethod = httpMethod;
			this.mediaType = mediaType;
			this.apiUriBuilder = new UriBuilder(apiUri);
			this.requestQueueId = requestQueueId;
		}

		private static bool Debug => Log.IsDebugEnabled && MPCommon.Config.Debug;

		public async Task<T> SendAsync(CancellationToken token)
		{
			HttpContent httpContent = null;
			string responseString;
			try
			{
				string requestContentBody = this.GetRequestContentBody();
				if (!string.IsNullOrEmpty(requestContentBody))
				{
					if (this.httpMethod == HttpMethod.Get || this.httpMethod == HttpMethod.Delete)
					{
						// Overwrites the builder's query. The builder is a field, so the change
						// persists into later SendAsync calls on the same instance.
						this.apiUriBuilder.Query = requestContentBody;
					}
					else
					{
						// Any other method with a payload, such as PATCH, throws here. The catch
						// below logs it and returns default(T).
						if (this.httpMethod != HttpMethod.Post)
						{
							if (this.httpMethod != HttpMethod.Put)
							{
								throw new InvalidOperationException("Cannot process HttpMethod: " + this.httpMethod);
							}
						}
						// A null encoding makes StringContent use UTF-8.
						httpContent = new StringContent(requestContentBody, null, this.mediaType);
					}
				}
			}
			catch (Exception ex)
			{
				HttpDataRequestBase<T>.Log.Error(ex, string.Format("Cannot create API request {0}: {1}", this.apiUriBuilder.Uri, ex.Message));
				return default(T);
			}
			HttpRequestMessage request = new HttpRequestMessage(this.httpMethod, this.apiUriBuilder.Uri)
			{
				Content = httpContent
			};
			// Requests from this class time out after 10 seconds.
			request.SetTimeout(HttpDataRequestBase<T>.OperationTimeOut);
			HttpUtils.AddRequestMessageHeaderAcceptJson(request);
			HttpResponseMessage responseMessage = null;
			try
			{
				responseMessage = await this.requestManager.AddOperation(new HttpRequestOperation(request, HttpCompletionOption.ResponseContentRead, token), this.requestQueueId);
				// The request is disposed and nulled right away, so the catch block will not
				// dispose it a second time.
				request.Dispose();
				request = null;
				// The body is read in full before the response is disposed a few lines below.
				responseString = ((responseMessage.Content != null) ? (await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false)) : null);
				if (HttpDataRequestBase<T>.Debug)
				{
					HttpDataRequestBase<T>.Log.Debug(string.Format("API: {0} response: [{1}] ", this.GetLogString(), responseMessage.StatusCode) + responseString.SubstringMax(1000));
				}
				bool isSuccess = responseMessage.IsSuccessStatusCode;
				if (responseMessage != null)
				{
					responseMessage.Dispose();
				}
				responseMessage = null;
				// Non-success statuses and empty content both give default(T), and the body is
				// discarded.
				if (!isSuccess || responseString == null)
				{
					return default(T);
				}
			}
			catch (Exception ex)
			{
				if (HttpDataRequestBase<T>.Debug)
				{
					HttpDataRequestBase<T>.Log.Debug(ex, "API: " + this.GetLogString() + " failed: " + ex.Message);
				}
				if (responseMessage != null)
				{
					responseMessage.Dispose();
				}
				responseMessage = null;
				if (request != null)
				{
					request.Dispose();
				}
				request = null;
				return default(T);
			}
			try
			{
				// Parse errors are logged with the first 1000 characters of the body, and
				// default(T) is returned.
				return this.ParseResult(responseString);
			}
			catch (Exception ex)
			{
				HttpDataRequestBase<T>.Log.Error(ex, "API: " + this.GetLogString() + " not a JSON response: " + responseString.SubstringMax(1000));
			}
			return default(T);
		}

		protected virtual T ParseResult(string responseStr)
		{
			return JsonConvert.DeserializeObject<T>(responseStr);
		}

		/// <summary>
		/// The default null means no query and no body.
		/// </summary>
		protected virtual string GetRequestContentBody()
		{
			return null;
		}

		private string GetLogString()
		{
			// Includes any query that SendAsync wrote into the builder.
			return string.Format("{0} {1}", this.httpMethod, this.apiUriBuilder);
		}

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private static readonly TimeSpan OperationTimeOut = TimeSpan.FromSeconds(10.0);

		public const string MediaTypeFormUrlencoded = "application/x-www-form-urlencoded";

		private readonly HttpRequestManager requestManager;

		private readonly HttpMethod httpMethod;

		private readonly UriBuilder apiUriBuilder;

		private readonly QueueId requestQueueId;

		private readonly string mediaType;
	}
}
