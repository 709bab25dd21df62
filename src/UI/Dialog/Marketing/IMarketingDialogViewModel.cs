/*
 * Read-only data for a marketing dialog: title, message, image URI, two button models and the
 * close button's analytics id.
 */
using System;
using Sydenor.UI.RemoteAnalytics.Model;

namespace Sydenor.UI.Dialog.Marketing
{
    public interface IMarketingDialogViewModel
    {
        string Title { get; }
        string Message { get; }
        Uri ImageUrl { get; }
        MarketingButtonViewModel PrimaryButton { get; }
        MarketingButtonViewModel SecondaryButton { get; }
        AnalyticsComponentButtonId CloseButtonAnalyticsId { get; }
    }
}
