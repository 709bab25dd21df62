/*
 * Answers matching HTTP requests with canned JSON read from Unity resources. The constructor loads
 * each resource in mockedData once and keeps only non-empty texts in mockedDataMemory.
 * ShouldMockRequest checks the URL against those keys and their switch. GenerateResponse returns
 * the stored text as a 200 JSON reply, and it throws unless ShouldMockRequest is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Sydenor.Backend.Http.RequestManager.DelegationHandler;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Challenge.Api
{
	[MockedResponseGenerator]
	public class ChallengeMockGenerator : IMockedResponseGenerator
	{
		/// <summary>
		/// Starts on; setting it false makes ShouldMockRequest reject "/challenges/list" requests.
		/// </summary>
		public bool MockListResponse { get; set; }= true;

		private readonly Dictionary<string, string> mockedData = new Dictionary<string, string> {
				// Challenge
				{ "/challenges/list", "TestData/Challenge/ChallengeListResponse" }
		};

		readonly Dictionary<string, string> mockedDataMemory = new Dictionary<string, string>();

		public ChallengeMockGenerator()
		{
			mockedData.ForEach(
					item =>
							{
								var response = Resources.Load<TextAsset>(item.Value).text;
								if (!string.IsNullOrEmpty(response)) {
									mockedDataMemory.Add(item.Key, response);
								}
							}
			);
		}

		public bool ShouldMockRequest(HttpRequestMessage request)
		{
			// Matching is by substring of the absolute URI, so a list URL with a query string
			// still matches.
			return mockedDataMemory.Any(mockedUrl => request.RequestUri.AbsoluteUri.Contains(mockedUrl.Key)&& MockingTurnedOnFor(mockedUrl.Key));
		}

		/// <summary>
		/// Keys with no case here are never mocked, even when their resource loaded.
		/// </summary>
		private bool MockingTurnedOnFor(string mockKey)
		{
			switch (mockKey) {
				case "/challenges/list":
					return MockListResponse;
				default:
					return false;
			}
		}

		public HttpResponseMessage GenerateResponse(HttpRequestMessage request)
		{			
			if (!ShouldMockRequest(request)) {
				throw new ArgumentException($"Request can not be mocked by this generator {GetType()}, Request :{request}", nameof(request));
			}

			var result = mockedData.FirstOrDefault(mockedUrl => request.RequestUri.AbsoluteUri.Contains(mockedUrl.Key));

			var apiResponse = mockedDataMemory.TryGetValue(result.Key, out var content) ? content : null;
			return new HttpResponseMessage(HttpStatusCode.OK) {
					Content = new StringContent(apiResponse, Encoding.UTF8, "application/json")
			};
		}
	}
}
