/*
 * Serves canned JSON responses for training-plan requests from Unity Resources text assets that
 * are loaded once, in the constructor. Requests are matched when a key appears anywhere in the
 * absolute URI. Each key can be switched on or off through the two public flags. GenerateResponse
 * checks ShouldMockRequest again and throws for any request it would not mock.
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

namespace Sydenor.Backend.TrainingPlan.Api
{
    [MockedResponseGenerator]
    public class TrainingPlanMockGenerator : IMockedResponseGenerator
    {
        public bool MockListResponse
        {
            get;
            set;
        } = true;
        public bool MockDetailResponse
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Keys are URI substrings. A detail URL such as .../training-plans/3 contains both
        /// training-plan keys, and GenerateResponse takes whichever matching entry comes first in
        /// enumeration order.
        /// </summary>
        private readonly Dictionary<string, string> mockedData = new()
        {
            {"/register", "TestData/TrainingPlanDetailResponse"},
            {"/training-plans/", "TestData/TrainingPlanDetailResponse"},
            {"/training-plans", "TestData/TrainingPlanResponse"}
        };

        private readonly Dictionary<string, string> mockedDataMemory = new Dictionary<string, string>();

        public TrainingPlanMockGenerator()
        {
            // Only assets with non-empty text are kept, so a key whose asset is empty never
            // matches.
            mockedData.ForEach(item => { 
                string s = Resources.Load<TextAsset>(item.Value).text;
                if (!string.IsNullOrEmpty(s))
                {
                    mockedDataMemory.Add(item.Key, s);
                }
            });
        }

        public bool ShouldMockRequest(HttpRequestMessage request)
        {
            // For example, with MockDetailResponse false and MockListResponse true,
            // .../training-plans/3 is still mocked because it contains '/training-plans'.
            return mockedDataMemory.Any(mockedUrl => request.RequestUri.AbsoluteUri.Contains(mockedUrl.Key) && MockingTurnedOnFor(mockedUrl.Key));
        }

        public HttpResponseMessage GenerateResponse(HttpRequestMessage request)
        {
            if (!ShouldMockRequest(request))
            {
                throw new ArgumentException($"Request can not be mocked by this generator {GetType()}, Request :{request}", nameof(request));
            }

            // This lookup ignores the flags and searches mockedData rather than the loaded set;
            // the JSON is then taken from mockedDataMemory.
            KeyValuePair<string, string> data = mockedData.FirstOrDefault(mockedUrl => request.RequestUri.AbsoluteUri.Contains(mockedUrl.Key));
            string responseJson = mockedDataMemory.TryGetValue(data.Key, out string assetjson) ? assetjson : null;

            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(responseJson, Encoding.UTF8, "application/json")
            };
        }

        private bool MockingTurnedOnFor(string mockKey)
        {
            // Keys not listed here, such as '/register', always give false, so requests that match
            // only those keys are never mocked.
            return mockKey switch
            {
                "/training-plans/" => MockDetailResponse,
                "/training-plans" => MockListResponse,
                _ => false
            };
        }
    }
}
