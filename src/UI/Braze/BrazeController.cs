/*
 * Unity component that puts a Braze adapter behind a game-facing API. Awake adds a
 * headless-browser component and subscribes to its JavaScript-SDK adapter. Initialize stores the
 * user id and passes the settings to the adapter, and when the adapter later reports Ready, the
 * stored id starts a user session. Incoming in-app messages are queued and republished on the
 * event aggregator; callers read the head of the queue and then log impressions, button clicks or
 * removal against it. Every adapter call except DebugWipe needs a user id and a Ready adapter, so
 * earlier calls are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using fastJSON;
using JetBrains.Annotations;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using Sydenor.UI.Braze.Data;
using Sydenor.UI.Braze.Data.CustomEvent;

namespace Sydenor.UI.Braze
{
    public class BrazeController : MonoBehaviourWithLog
    {
        #region Constants

        private const string BrazeControllerGameObject = "BrazeController";

        #endregion

        #region Variables

        /// <summary>
        /// Messages received and not yet removed, in arrival order; a message must be in this list
        /// before impression, click or removal calls reach the adapter.
        /// </summary>
        private readonly List<InAppMessageData> messageQueue = new List<InAppMessageData>();
        private IEventAggregator messenger;

        #endregion

        #region Create

        public static BrazeController CreateBrazeController(UnityEngine.Transform parentTransform)
        {
            return new UnityEngine.GameObject(BrazeControllerGameObject) { transform = { parent = parentTransform } }.AddComponent<BrazeController>();
        }

        #endregion

        #region Properties

        public string BrazeUserId { get; private set; }

        private IBrazeAdapter BrazeAdapter { get; set; }

        /// <summary>
        /// Both conditions are needed: a user id, which only Initialize sets, and an adapter that
        /// has reported Ready.
        /// </summary>
        private bool IsBrazeReady => BrazeUserId != null && BrazeAdapter.State == BrazeAdapterState.Ready;
        public bool IsBrazeSupported => !(BrazeAdapter is BrazeAdapterStub);

        #endregion

        #region Events handling

        [UsedImplicitly]
        private void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();

            var headlessBrowser = gameObject.AddComponent<BrazeHeadlessBrowser>();
            // The adapter here is always the browser-hosted JavaScript one, so IsBrazeSupported is
            // true for objects set up this way.
            BrazeAdapter = headlessBrowser.BrazeAdapter;

            BrazeAdapter.StateChanged += AdapterOnStateChanged;
            BrazeAdapter.InAppMessageReceived += AdapterInAppMessageReceived;
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Unsubscribing keeps the adapter from calling back into a destroyed component.
            BrazeAdapter.StateChanged -= AdapterOnStateChanged;
            BrazeAdapter.InAppMessageReceived -= AdapterInAppMessageReceived;
            messageQueue.Clear();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must be called once with a non-empty user id; a second call throws
        /// InvalidOperationException because BrazeUserId is already set. The session itself starts
        /// later, in AdapterOnStateChanged.
        /// </summary>
        public void Initialize(BrazeSdkSettingsData sdkSettings, string brazeUserId)
        {
            if (string.IsNullOrEmpty(brazeUserId))
            {
                throw new ArgumentNullException(nameof(brazeUserId), $"'{nameof(brazeUserId)}' cannot be null or empty.");
            }

            if (BrazeUserId != null)
            {
                throw new InvalidOperationException("Init can be called just once after instance of object is created.");
            }

            BrazeUserId = brazeUserId;
            if (sdkSettings == null)
            {
                throw new ArgumentNullException(nameof(sdkSettings));
            }

            BrazeAdapter.InitializeSdk(sdkSettings);
        }

        /// <summary>
        /// Returns the oldest queued message without removing it, or null when the queue is empty;
        /// the same message stays first until RemoveInAppMessage takes it out.
        /// </summary>
        public InAppMessageData GetMessage()
        {
            return messageQueue.FirstOrDefault();
        }

        public void LogCustomEvent(IBrazeCustomEvent customEvent)
        {
            // A Ready SDK and a non-null event are both required; otherwise the event is not sent
            // and only a warning is logged.
            if (IsBrazeReady && customEvent != null)
            {
                BrazeAdapter.LogCustomEvent(customEvent.FullName, customEvent.Properties);
                log.Info($"Braze LogCustom event '{customEvent.FullName}' has been fired.");
            }
            else
            {
                log.Warn($"Braze event name is null or empty for {nameof(LogCustomEvent)}. Set properly BrazeDebugPanelCustomEvent.");
            }
        }

        public void DebugWipe()
        {
            BrazeAdapter.WipeData();
        }

        public bool LogInAppMessageImpression(InAppMessageData message)
        {
            if (IsBrazeReady && messageQueue.Contains(message))
            {
                BrazeAdapter.LogMessageImpression(message);
                return true;
            }

            return false;
        }

        public bool LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button)
        {
            // The button must belong to the queued message; a null message or null Buttons makes
            // the null-conditional chain yield null, which fails the == true test.
            if (IsBrazeReady && messageQueue.Contains(message) && message?.Buttons?.Contains(button) == true)
            {
                BrazeAdapter.LogInAppMessageButtonClick(message, button);
                return true;
            }

            return false;
        }

        public bool RemoveInAppMessage(InAppMessageData message)
        {
            // Removes the message from the local queue first, then asks the adapter to release its
            // own data for that message.
            if (IsBrazeReady && messageQueue.Contains(message))
            {
                messageQueue.Remove(message);
                BrazeAdapter.CleanInAppMessage(message);
                return true;
            }

            return false;
        }

        public void Destroy()
        {
            gameObject.Destroy();
        }

        #endregion

        #region Callbacks

        [UsedImplicitly]
        private void AdapterOnStateChanged(object sender, BrazeAdapterStateEventArgs e)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug($"AppBoyAdapter state changed - current state: {e.State}");
            }

            // Initialize stores BrazeUserId before it starts the SDK, so the id is already set
            // when Ready arrives here.
            if (e.State == BrazeAdapterState.Ready)
            {
                BrazeAdapter.StartUserSession(BrazeUserId);
            }
        }

        [UsedImplicitly]
        private void AdapterInAppMessageReceived(object sender, InAppMessageEventArgs messageReceivedMessage)
        {
            // A null message is logged and is neither queued nor published.
            if (messageReceivedMessage.Message == null)
            {
                log.Error("BrazeController AdapterInAppMessageReceived failed. Message is null.");
                return;
            }

            messageQueue.Add(messageReceivedMessage.Message);
            log.Info($"New inApp message has been received. Title:{messageReceivedMessage.Message.Title ?? "null"}, Message: {messageReceivedMessage.Message.Message ?? "null"}");
            // Publishing on a background thread means aggregator handlers run off the thread that
            // received the message.
            messenger.PublishOnBackgroundThread(new BrazeInAppMessageReceivedMessage(messageReceivedMessage.Message));
        }

        #endregion
    }
}
