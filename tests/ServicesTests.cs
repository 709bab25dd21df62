/*
 * Checks how the app's service code behaves, with each test building one object directly and
 * inspecting its output: hub message framing and decoding, retry delays, in-app message settings
 * and parsing, screen-view events, and the support chat's startup. The chat test alone touches
 * shared global state: it points IoC resolution at null and listens to Unity's log. It restores
 * both in a finally block, so later tests see the previous resolver and no extra listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Caliburn.Micro;
using Editor.Sydenor.Build.Braze;
using BestHTTP.PlatformSupport.Memory;
using Newtonsoft.Json.Linq;
using Sydenor.Backend.AnalyticsNew.Snowplow.NativeEvent;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.UI;
using Sydenor.UI.Braze.Data;
using UnityEngine;
using Xunit;
using Zendesk.Internal.Models.Common;
using Zendesk.UI;

namespace Tests
{
    /// <summary>
    /// Rules of the app's code that talks to the online services.
    /// </summary>
    public class ServicesTests
    {
        [Fact]
        public void HubMessagesEndWithRecordSeparatorAndDecodeOnlyTheirSegment()
        {
            var encoder = new SignalRBestHttpJsonEncoder();
            BufferSegment encoded = encoder.Encode(new Dictionary<string, object> { { "type", 6 } });
            // 30 is the record-separator byte that ends each SignalR JSON message. The last byte
            // is read at Offset + Count - 1 because the pooled buffer in Data can be longer than
            // the message.
            Assert.Equal(30, encoded.Data[encoded.Offset + encoded.Count - 1]);

            byte[] json = Encoding.UTF8.GetBytes("{\"a\":1}");
            byte[] padded = new byte[json.Length + 10];
            // The JSON sits at offset 3, with 7 zero bytes after it. The decode only succeeds if
            // the encoder honours the segment's offset and count instead of parsing the whole
            // array.
            Array.Copy(json, 0, padded, 3, json.Length);
            JObject decoded = encoder.DecodeAs<JObject>(new BufferSegment(padded, 3, json.Length));
            Assert.Equal(1, decoded.Value<int>("a"));
        }

        [Fact]
        public void CompAppRetryDelaysGrowBy500MsAndStopAfterTen()
        {
            var policy = new CompAppRetryPolicy();
            // Eleven calls are made on the same policy instance. The first delay is zero, the
            // tenth is 9 × 500 = 4500 ms, and the eleventh is null, which ends retrying.
            var delays = Enumerable.Range(0, 11).Select(_ => policy.GetNextRetryDelay(null)).ToList();
            Assert.Equal(TimeSpan.Zero, delays[0]);
            Assert.Equal(TimeSpan.FromMilliseconds(4500), delays[9]);
            Assert.Null(delays[10]);
        }

        [Fact]
        public void ReleaseBuildsKeepTriggeredBrazeMessages30SecondsApart()
        {
            Assert.Equal(30, new BrazeConfig(false, RuntimePlatform.WindowsPlayer).MinTriggerInterval);
        }

        [Fact]
        public void ModalMessageWithTwoButtonsHasPrimaryOneAndSecondaryZero()
        {
            // The button with id 0 comes first in the array. The assertions show that primary and
            // secondary are picked by id, not by position.
            const string json = "{\"type\":\"MODAL\",\"message\":\"m\",\"header\":\"h\",\"btns\":["
                                + "{\"id\":0,\"text\":\"No\",\"click_action\":\"NONE\"},"
                                + "{\"id\":1,\"text\":\"Yes\",\"click_action\":\"URI\",\"uri\":\"https://a.b\"}]}";
            InAppMessageData message = InAppMessageDataExtension.CreateFromMobileJson(json);
            Assert.Equal("h", message.Title);
            Assert.Equal("Yes", message.GetPrimaryButton().Text);
            Assert.Equal("URI", message.GetPrimaryButton().ClickActionType);
            Assert.Equal("No", message.GetSecondaryButton().Text);
        }

        [Fact]
        public void ScreenViewNamesThePreviousScreen()
        {
            var first = new MobileScreenView(null).WithName("dashboard");
            var second = new MobileScreenView(first).WithName("routes");
            // ue_pr is Snowplow's self-describing event payload, and the screen's own fields sit
            // two data levels down inside it.
            string data = second.Build(new List<SnowplowTracker.Payloads.Contexts.IContext>()).GetPayload().Get("ue_pr");
            JToken screen = JObject.Parse(data)["data"]["data"];
            Assert.Equal("routes", screen.Value<string>("name"));
            Assert.Equal("dashboard", screen.Value<string>("previousName"));
        }

        /// <summary>
        /// The customer-care chat, opened with "Chat now", sets up the support SDK from its prefab
        /// and the settings, then waits frame after frame for the support service, which cannot
        /// be reached: the chat stays open and nothing fails.
        /// </summary>
        [Fact]
        public void TheChatWaitsForTheSupportServiceWithoutFailing()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-chat-test-" + Guid.NewGuid().ToString("N")));
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            var failures = new List<string>();
            Application.LogCallback record = (condition, stackTrace, type) =>
            {
                // Only exceptions whose stack trace passes through ZendeskController are recorded,
                // so unrelated engine errors don't fail the test.
                if (type == LogType.Exception && stackTrace.Contains(nameof(ZendeskController)))
                {
                    failures.Add(condition);
                }
            };
            Application.logMessageReceived += record;
            try
            {
                var screen = new GameObject("Screen");
                var chat = screen.AddComponent<ZendeskController>();
                // The five frames give the controller time to create the prefab and for
                // initialisation to reach its failed state.
                for (var i = 0; i < 5; i++)
                {
                    EngineHost.Frame();
                }

                var zendesk = GameObject.Find("Zendesk(Clone)").GetComponent<ZendeskMain>();
                Assert.Equal(InitialisationStatus.Failed, zendesk.InitialisationStatus);
                Assert.Equal("sydenor_app", zendesk.commonTags);
                // Unity's overloaded null comparison makes a destroyed component equal null, so
                // this shows the chat survived the failed initialisation.
                Assert.True(chat != null);
                Assert.Empty(failures);
                UnityEngine.Object.Destroy(screen);
                // Destroy takes effect at the end of a frame, so one more frame removes the screen
                // before the test ends.
                EngineHost.Frame();
            }
            finally
            {
                Application.logMessageReceived -= record;
                IoC.GetInstance = previous;
            }
        }
    }
}
