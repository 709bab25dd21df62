/*
 * Adapter that does nothing: every call is a no-op, State stays at its default of Undefined, and
 * neither event is ever raised.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Braze.Data;

namespace Sydenor.UI.Braze
{
    /// <summary>
    /// BrazeController.IsBrazeSupported tests for this type, so an instance of it marks Braze as
    /// unsupported.
    /// </summary>
    public class BrazeAdapterStub : IBrazeAdapter
    {
        public event EventHandler<InAppMessageEventArgs> InAppMessageReceived;
        public event EventHandler<BrazeAdapterStateEventArgs> StateChanged;

        public BrazeAdapterState State { get; private set; }

        public void InitializeSdk(BrazeSdkSettingsData settingsData)
        {
        }

        public bool StartUserSession(string brazeUserId)
        {
            // Reports that no session was started, because the stub never reaches Ready.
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
