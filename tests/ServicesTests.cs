using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP.PlatformSupport.Memory;
using Newtonsoft.Json.Linq;
using Sydenor.Backend.AnalyticsNew.Snowplow.NativeEvent;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.UI.Braze.Data;
using Xunit;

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
            Assert.Equal(30, encoded.Data[encoded.Offset + encoded.Count - 1]);

            byte[] json = Encoding.UTF8.GetBytes("{\"a\":1}");
            byte[] padded = new byte[json.Length + 10];
            Array.Copy(json, 0, padded, 3, json.Length);
            JObject decoded = encoder.DecodeAs<JObject>(new BufferSegment(padded, 3, json.Length));
            Assert.Equal(1, decoded.Value<int>("a"));
        }

        [Fact]
        public void CompAppRetryDelaysGrowBy500MsAndStopAfterTen()
        {
            var policy = new CompAppRetryPolicy();
            var delays = Enumerable.Range(0, 11).Select(_ => policy.GetNextRetryDelay(null)).ToList();
            Assert.Equal(TimeSpan.Zero, delays[0]);
            Assert.Equal(TimeSpan.FromMilliseconds(4500), delays[9]);
            Assert.Null(delays[10]);
        }

        [Fact]
        public void ModalMessageWithTwoButtonsHasPrimaryOneAndSecondaryZero()
        {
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
            string data = second.Build(new List<SnowplowTracker.Payloads.Contexts.IContext>()).GetPayload().Get("ue_pr");
            JToken screen = JObject.Parse(data)["data"]["data"];
            Assert.Equal("routes", screen.Value<string>("name"));
            Assert.Equal("dashboard", screen.Value<string>("previousName"));
        }
    }
}
