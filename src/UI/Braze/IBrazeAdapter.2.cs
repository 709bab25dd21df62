/*
 * Braze SDK wrapper contract: state with a change event, SDK initialization, user sessions, data
 * wipe, custom event logging, and in-app message delivery, impressions, button clicks and cleanup.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.UI.Braze.Data;

namespace Sydenor.UI.Braze
{
    public interface IBrazeAdapter
    {
        BrazeAdapterState State { get; }
        event EventHandler<InAppMessageEventArgs> InAppMessageReceived;
        event EventHandler<BrazeAdapterStateEventArgs> StateChanged;
        void InitializeSdk(BrazeSdkSettingsData settings);
        bool StartUserSession(string brazeUserId);
        void WipeData();
        /// <summary>
        /// Properties may be null, as the CanBeNull annotation marks.
        /// </summary>
        void LogCustomEvent(string eventName, [CanBeNull] Dictionary<string, object> properties);
        void LogMessageImpression(InAppMessageData message);
        void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button);
        void CleanInAppMessage(InAppMessageData message);
    }
}
