/*
 * Contract shared by the JavaScript, mobile and stub adapters: a state with change notification,
 * SDK start, user session, data wipe, custom event logging, and logging for in-app messages
 * received through InAppMessageReceived.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.UI.Braze.Data;

namespace Sydenor.UI.Braze
{
    #region IBrazeAdapter

    public interface IBrazeAdapter
    {
        event EventHandler<InAppMessageEventArgs> InAppMessageReceived;
        event EventHandler<BrazeAdapterStateEventArgs> StateChanged;

        BrazeAdapterState State { get; }
        void InitializeSdk(BrazeSdkSettingsData settings);
        bool StartUserSession(string brazeUserId);
        void WipeData();

        void LogCustomEvent(string eventName, Dictionary<string, object> properties);
        void LogMessageImpression(InAppMessageData message);
        void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button);
        void CleanInAppMessage(InAppMessageData message);
    }

    #endregion
}
