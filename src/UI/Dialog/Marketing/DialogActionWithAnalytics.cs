/*
 * Extends a dialog action with an analytics button id, which IconMarketingDialog uses to
 * initialize the button's analytics.
 */
using System;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing
{
    public class DialogActionWithAnalytics : DialogAction
    {
        public AnalyticsComponentButtonId AnalyticsButtonId { get; }

        public DialogActionWithAnalytics(
            string title,
            DialogActionStyle style,
            AnalyticsComponentButtonId analyticsButtonId,
            Action action) : base(title, style, action)
        {
            // A null id throws, which is why callers fall back to a plain DialogAction when no id
            // exists.
            AnalyticsButtonId = analyticsButtonId ?? throw new ArgumentNullException($"{nameof(analyticsButtonId)} should not be null for {nameof(DialogActionWithAnalytics)}");
        }
    }
}
