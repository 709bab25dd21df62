/*
 * Implements IBrazeAdapter with no behavior. It always reports BrazeAdapterState.None and refuses
 * to start sessions. Its SDK, session, logging and message calls return without doing anything.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Braze.Data;
using UnityEngine;

namespace Sydenor.UI.Braze
{
    public class BrazeAdapterStub : IBrazeAdapter
    {
        public BrazeAdapterState State => BrazeAdapterState.None;

        public event EventHandler<InAppMessageEventArgs> InAppMessageReceived;
        public event EventHandler<BrazeAdapterStateEventArgs> StateChanged;

        public void InitializeSdk(BrazeSdkSettingsData settings)
        {
        }

        /// <summary>
        /// Returns false, so callers learn that no user session was started.
        /// </summary>
        public bool StartUserSession(string brazeUserId)
        {
            return false;
        }

        public void WipeData()
        {
        }

        public void LogCustomEvent(string eventName, Dictionary<string, object> properties)
        {
        }

        public void LogMessageImpression(InAppMessageData message)
        {
        }

        public void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button)
        {
        }

        public void CleanInAppMessage(InAppMessageData message)
        {
        }
    }
}
