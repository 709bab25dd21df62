/*
 * Holds one marketing dialog button's settings, which do not change after construction. The Uri
 * and analytics id are optional and default to null, and a null analytics id makes
 * IconMarketingDialog create a plain DialogAction.
 */
using System;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing
{
    public class MarketingButtonViewModel
    {
        public string Title { get; }
        public DialogActionStyle ActionStyle { get; }
        public Uri ActionUri { get; }
        public AnalyticsComponentButtonId AnalyticsId { get; }

        public MarketingButtonViewModel(string title, DialogActionStyle style, Uri actionUri = null, AnalyticsComponentButtonId analyticId = null)
        {
            Title = title;
            ActionStyle = style;
            ActionUri = actionUri;
            AnalyticsId = analyticId;
        }
    }
}
