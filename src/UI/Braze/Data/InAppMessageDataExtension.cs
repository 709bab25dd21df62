/*
 * Helpers over InAppMessageData: they choose the primary and secondary buttons by id, and convert
 * native mobile SDK JSON into InAppMessageData with a new random TriggerId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Appboy.Models.InAppMessage;
using JetBrains.Annotations;

namespace Sydenor.UI.Braze.Data
{
    public static class InAppMessageDataExtension
    {
        #region inApp buttons

        [CanBeNull]
        public static InAppMessageButtonData GetPrimaryButton(this InAppMessageData thiz)
        {
            if (thiz?.Buttons == null)
            {
                return null;
            }

            // With zero or one button, the primary is the one with id 0; with two or more, it is
            // the one with id 1. Example: ids 0 and 1 give primary 1 and secondary 0, while a lone
            // button with id 1 gives no primary.
            return thiz.Buttons.Count <= 1 ? thiz.Buttons.FirstOrDefault(b => b.Id == 0) : thiz.Buttons.FirstOrDefault(b => b.Id == 1);
        }

        [CanBeNull]
        public static InAppMessageButtonData GetSecondaryButton(this InAppMessageData thiz)
        {
            // With fewer than two buttons there is no secondary; otherwise it is the button with
            // id 0.
            if (thiz?.Buttons == null || thiz.Buttons.Count <= 1)
            {
                return null;
            }

            return thiz.Buttons.FirstOrDefault(b => b.Id == 0);
        }

        #endregion

        public static InAppMessageData CreateFromMobileJson(string inAppMobileMessageJson)
        {
            // Message text and image are taken from any message type, but header and buttons only
            // from immersive ones; for other types they stay null.
            var inAppMessage = InAppMessageFactory.BuildInAppMessage(inAppMobileMessageJson);

            List<InAppMessageButtonData> buttons = null;
            string header = null;
            if (inAppMessage is IInAppMessageImmersive immersiveInAppMessage)
            {
                header = immersiveInAppMessage.Header;

                if (immersiveInAppMessage.Buttons != null && immersiveInAppMessage.Buttons.Count > 0)
                {
                    buttons = immersiveInAppMessage.Buttons
                        .Select(button => new InAppMessageButtonData
                        {
                            ActionUri = button.URI,
                            Id = button.ButtonID,
                            Text = button.Text,
                            ClickActionType = button.ButtonClickAction switch
                            {
                                Appboy.Models.ClickAction.NEWS_FEED => "NEWS_FEED",
                                Appboy.Models.ClickAction.URI => "URI",
                                Appboy.Models.ClickAction.NONE => "NONE",
                                _ => throw new ArgumentOutOfRangeException("Braze unknow inApp message click action type. ButtonClickAction:" + Enum.GetName(typeof(Appboy.Models.ClickAction), button.ButtonClickAction))
                            }
                        })
                        .ToList();
                }
            }

            return new InAppMessageData
            {
                TriggerId = Guid.NewGuid().ToString(),
                ImageUrl = inAppMessage.ImageURI,
                Message = inAppMessage.Message,
                Title = header,
                Buttons = buttons
            };
        }
    }
}
