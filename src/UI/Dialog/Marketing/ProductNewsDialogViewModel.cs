/*
 * Adapts in-app message data to the marketing dialog model. The title and message are copied, and
 * the image URL is kept only if it parses as absolute. A primary button is created whenever the
 * data has one, while a secondary button needs a "URI" click action type and a link that parses.
 * The close-button analytics id is always null.
 */
using System;
using Sydenor.UI.Braze.Data;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing
{
    public class ProductNewsDialogViewModel : IMarketingDialogViewModel
    {
        public string Title { get; }
        public string Message { get; }
        public Uri ImageUrl { get; }
        public InAppMessageData InAppMessage { get; }
        public MarketingButtonViewModel PrimaryButton { get; }
        public MarketingButtonViewModel SecondaryButton { get; }
        public AnalyticsComponentButtonId CloseButtonAnalyticsId => null;

        public ProductNewsDialogViewModel(InAppMessageData messageData)
        {
            // Null message data throws instead of producing an empty model.
            InAppMessage = messageData ?? throw new ArgumentNullException(nameof(messageData));

            Title = messageData.Title;
            Message = messageData.Message;
            if (Uri.TryCreate(messageData.ImageUrl, UriKind.Absolute, out var uri))
            {
                ImageUrl = uri;
            }

            var buttonData = messageData.GetPrimaryButton();
            if (buttonData != null)
            {
                // The parse result is ignored: if parsing fails the link is null, but the primary
                // button is still created.
                Uri.TryCreate(buttonData.ActionUri, UriKind.RelativeOrAbsolute, out var primaryButtonLink);
                // Missing button text falls back to the localized close label.
                PrimaryButton = new MarketingButtonViewModel(buttonData.Text ?? I18n.General.Get("closeButton"),
                    DialogActionStyle.Default, primaryButtonLink);
            }

            buttonData = messageData.GetSecondaryButton();
            if (buttonData != null &&
                string.Equals(buttonData.ClickActionType, "URI", StringComparison.InvariantCultureIgnoreCase) &&
                Uri.TryCreate(buttonData.ActionUri, UriKind.RelativeOrAbsolute, out var secondaryButtonLink))
            {
                SecondaryButton = new MarketingButtonViewModel(buttonData.Text ?? I18n.General.Get("linkButton"),
                    DialogActionStyle.Destructive,
                    secondaryButtonLink);
            }
        }
    }
}
