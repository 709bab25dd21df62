/*
 * Adapter that runs the Braze JavaScript SDK inside an offscreen web view. Start sets Initializing
 * and waits for the browser; when the browser is ready, a native callback is registered and a
 * local init page is loaded. SDK initialization needs both a loaded page and stored settings, in
 * either order: InitializeSdk starts it at once if the view already reports IsReady, otherwise
 * OnUrlLoaded does. The page answers through the callback with a string array whose first element
 * selects either an SDK readiness report or an incoming in-app message. A readiness report sets
 * State, which raises StateChanged.
 */
using System;
using fastJSON;
using JetBrains.Annotations;
using NLog;
using UnityEngine;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;
using Sydenor.UI.Braze.Data;
using Sydenor.UI.WebBrowser;

namespace Sydenor.UI.Braze
{
    public class BrazeJsSdkAdapter : WebView, IBrazeAdapter
    {
        #region Constants

        /// <summary>
        /// Local page that is loaded once the browser is ready; finishing that load calls
        /// OnUrlLoaded.
        /// </summary>
        private const string BrazeInitURL = "streaming-assets://BrazeInit.html";

        /// <summary>
        /// Name under which OnBrazeJsSdkMessageReceived is registered so the page can call back
        /// into Unity; the constants below name page functions invoked through CallFunction.
        /// </summary>
        private const string SendMessageToUnityJsCallback = "SendMessageToUnityNative";
        private const string BrazeJsStartUserSessionJsFuncCall = "BrazeJsStartUserSessionCall";
        private const string BrazeJsLogInAppMessageImpressionFuncCall = "BrazeJsLogInAppMessageImpressionCall";
        private const string BrazeJsLogInAppMessageButtonClickFuncCall = "BrazeJsLogInAppMessageButtonClickCall";
        private const string BrazeJsCleanInAppMessageFuncCall = "BrazeJsCleanInAppMessageCall";
        private const string BrazeJsDestroyFuncCall = "BrazeJsDestroyCall";
        private const string BrazeJsInitializeSdkFuncCall = "BrazeJsInitializeSdkCall";
        private const string BrazeLogCustomEventCall = "BrazeJsLogCustomEventCall";
        private const string BrazeJsWipeDataCall = "BrazeJsWipeDataCall";

        #endregion

        #region Singleton(s)

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        #endregion
        
        #region Variables

        private BrazeSdkSettingsData sdkSettings;
        private BrazeJsSdkInfoData sdkInfo;
        private BrazeAdapterState state;

        #endregion

        #region Properties

        private static bool Debug => Log.IsDebugEnabled;

        #endregion

        #region IBrazeAdapter

        public BrazeAdapterState State
        {
            get => state;

            private set
            {
                // Only a real change is stored and announced, so setting the same state again
                // raises no StateChanged.
                if (state != value)
                {
                    state = value;
                    StateChanged?.Invoke(this, new BrazeAdapterStateEventArgs(value));
                }
            }
        }

        public event EventHandler<InAppMessageEventArgs> InAppMessageReceived;
        public event EventHandler<BrazeAdapterStateEventArgs> StateChanged;

        #endregion

        #region Events handling

        [UsedImplicitly]
        protected override void Start()
        {
            Initialize();
            Size = new Vector2(800, 600);
            State = BrazeAdapterState.Initializing;
            BrowserReady += OnBrowserReady;
            BeforeDestroy += OnBeforeDestroy;
        }

        [UsedImplicitly]
        private void OnBeforeDestroy(object sender, EventArgs e)
        {
            // The page's destroy function is called only after the SDK has reported ready.
            if (State == BrazeAdapterState.Ready)
            {
                FreeBrazeJsSdk();
            }

            BeforeDestroy -= OnBeforeDestroy;
        }

        [UsedImplicitly]
        private void OnBrowserReady(object sender, EventArgs e)
        {
            // The callback is registered before the page URL is set, so the page has a receiver
            // for its first message.
            RegisterFunction(SendMessageToUnityJsCallback, OnBrazeJsSdkMessageReceived);
            Url = BrazeInitURL;

            // One-shot handler: it unsubscribes itself, so a later BrowserReady does not reload
            // the page.
            BrowserReady -= OnBrowserReady;
        }

        protected override void OnUrlLoaded(Uri loadedUrl)
        {
            // Settings may not have arrived yet; in that case InitializeSdk starts the SDK when
            // they do.
            if (sdkSettings != null)
            {
                InitAppBoySdk(sdkSettings);
            }
        }

        #endregion

        #region Methods

        public void InitializeSdk(BrazeSdkSettingsData settings)
        {
            // A second call throws, even when it passes the same settings.
            if (sdkSettings != null)
            {
                throw new InvalidOperationException($"{nameof(InitializeSdk)} method can be called just once during adapter set up!");
            }

            sdkSettings = settings;
            if (IsReady)
            {
                InitAppBoySdk(sdkSettings);
            }
        }

        public bool StartUserSession(string brazeUserId)
        {
            // Returns false and sends nothing until the page has reported the SDK ready.
            if (State != BrazeAdapterState.Ready)
            {
                return false;
            }

            CallFunction(BrazeJsStartUserSessionJsFuncCall).WithParam(brazeUserId).Call();
            return true;
        }

        public void WipeData()
        {
            if (State != BrazeAdapterState.Ready)
            {
                return;
            }

            CallFunction(BrazeJsWipeDataCall).Call();
        }

        public void LogCustomEvent(string eventName, System.Collections.Generic.Dictionary<string, object> properties)
        {
            // Null properties are sent as an empty JSON object; otherwise fastJSON serializes the
            // dictionary. This method does not check State itself, because the controller only
            // calls it when Ready.
            var jsonProperties = "{}";
            if (properties != null)
            {
                jsonProperties = JSON.ToJSON(properties);
            }

            CallFunction(BrazeLogCustomEventCall).WithParam(eventName).WithParam(jsonProperties).WithThen((string jsReturn) => Log.Info($"{BrazeLogCustomEventCall} js function returned value - [value={jsReturn}]")).Call();
        }

        public void LogMessageImpression(InAppMessageData message)
        {
            // The page identifies the message by its TriggerId; the page's return value is logged
            // only when debug logging is on.
            var callFuncBuilder = CallFunction(BrazeJsLogInAppMessageImpressionFuncCall).WithParam(message.TriggerId);
            if (Debug)
            {
                callFuncBuilder.WithThen((string jsReturn) => Log.Debug($"{BrazeJsLogInAppMessageImpressionFuncCall} js function returned value - [value={jsReturn}]"));
            }

            callFuncBuilder.Call();
        }

        public void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button)
        {
            // Arguments go in order: the message TriggerId, then the button Id.
            var callFuncBuilder = CallFunction(BrazeJsLogInAppMessageButtonClickFuncCall).WithParam(message.TriggerId).WithParam(button.Id);
            if (Debug)
            {
                callFuncBuilder.WithThen((string jsReturn) => Log.Debug($"{BrazeJsLogInAppMessageButtonClickFuncCall} js function returned value - [value={jsReturn}]"));
            }

            callFuncBuilder.Call();
        }

        public void CleanInAppMessage(InAppMessageData message)
        {
            CallFunction(BrazeJsCleanInAppMessageFuncCall).WithParam(message.TriggerId).Call();
        }

        #endregion

        #region Braze JS calls

        private void FreeBrazeJsSdk()
        {
            if (State == BrazeAdapterState.Ready)
            {
                CallFunction(BrazeJsDestroyFuncCall).Call();
            }
        }

        private void InitAppBoySdk(BrazeSdkSettingsData settings)
        {
            // The API key and endpoint go as separate arguments, followed by the settings object
            // as JSON.
            CallFunction(BrazeJsInitializeSdkFuncCall).WithParam(settings.ApiKey).WithParam(settings.SdkEndpoint).WithJsonAsString(settings).Call();
        }

        private void OnBrazeJsSdkMessageReceived(string[] jsParams)
        {
            // Messages with fewer than two elements are ignored, as is any first element that
            // matches neither case.
            if (jsParams.Length < 2)
            {
                return;
            }

            switch (jsParams[0])
            {
                case "js-sdk-initialized":
                    sdkInfo = JSON.ToObject<BrazeJsSdkInfoData>(jsParams[1]);
                    // If the page reports sdkReady false, the adapter ends in
                    // InitializationFailed; nothing here retries.
                    State = sdkInfo.SdkReady ? BrazeAdapterState.Ready : BrazeAdapterState.InitializationFailed;
                    break;
                case "in-app-message":
                    // The TriggerId is whatever the page supplied in its JSON.
                    var inAppMessage = JSON.ToObject<InAppMessageData>(jsParams[1]);
                    InAppMessageReceived?.Invoke(this, new InAppMessageEventArgs(inAppMessage));
                    break;
            }
        }

        #endregion
    }
}
