// Stand-in for Appboy.Models and Appboy.Models.InAppMessage: reads the in-app message JSON
// that the native Braze SDK hands over (message, image_url, header, buttons).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Appboy.Models
{
    /// <summary>
    /// What a button press does.
    /// </summary>
    public enum ClickAction
    {
        NEWS_FEED,
        URI,
        NONE
    }
}

namespace Appboy.Models.InAppMessage
{
    using Appboy.Models;

    /// <summary>
    /// An in-app message.
    /// </summary>
    public interface IInAppMessage
    {
        string Message { get; }

        string ImageURI { get; }
    }

    /// <summary>
    /// A modal or full-screen message, which has a header and buttons.
    /// </summary>
    public interface IInAppMessageImmersive : IInAppMessage
    {
        string Header { get; }

        List<InAppMessageButton> Buttons { get; }

        void LogButtonClicked(int buttonId);
    }

    /// <summary>
    /// A button of an immersive message.
    /// </summary>
    public class InAppMessageButton
    {
        public int ButtonID { get; set; }

        public string Text { get; set; }

        public string URI { get; set; }

        public ClickAction ButtonClickAction { get; set; }
    }

    /// <summary>
    /// Builds a message from the SDK's JSON: types MODAL and FULL are immersive.
    /// </summary>
    public static class InAppMessageFactory
    {
        public static IInAppMessage BuildInAppMessage(string json)
        {
            JObject message = JObject.Parse(json);
            string type = message.Value<string>("type");
            if (type == "MODAL" || type == "FULL")
            {
                return new ImmersiveMessage(message);
            }

            return new SimpleMessage(message);
        }

        private class SimpleMessage : IInAppMessage
        {
            public SimpleMessage(JObject json)
            {
                Message = json.Value<string>("message");
                ImageURI = json.Value<string>("image_url");
            }

            public string Message { get; }

            public string ImageURI { get; }
        }

        /// <summary>
        /// Button clicks are logged to the native SDK, which is absent, so they go nowhere.
        /// </summary>
        private sealed class ImmersiveMessage : SimpleMessage, IInAppMessageImmersive
        {
            public ImmersiveMessage(JObject json) : base(json)
            {
                Header = json.Value<string>("header");
                Buttons = (json["btns"] as JArray ?? new JArray())
                    .OfType<JObject>()
                    .Select(button => new InAppMessageButton
                    {
                        ButtonID = button.Value<int?>("id") ?? 0,
                        Text = button.Value<string>("text"),
                        URI = button.Value<string>("uri"),
                        ButtonClickAction = ToClickAction(button.Value<string>("click_action"))
                    })
                    .ToList();
            }

            public string Header { get; }

            public List<InAppMessageButton> Buttons { get; }

            public void LogButtonClicked(int buttonId)
            {
            }

            private static ClickAction ToClickAction(string value)
            {
                switch (value)
                {
                    case "NEWS_FEED":
                        return ClickAction.NEWS_FEED;
                    case "URI":
                        return ClickAction.URI;
                    default:
                        return ClickAction.NONE;
                }
            }
        }
    }
}
