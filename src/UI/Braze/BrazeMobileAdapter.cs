/*
 * Adapter over the native Braze mobile SDK, reached through AppboyBinding and a scene GameObject
 * that carries a BrazeMobileCallback component. InitializeSdk finds that component, subscribes to
 * its message event, sets Ready and drains messages the component queued before the adapter
 * existed. Each incoming message JSON becomes an InAppMessageData, and its original text is kept
 * under the TriggerId, because impressions and button clicks are reported to the SDK with that
 * original JSON; CleanInAppMessage drops the stored text. Most calls return silently when not
 * Ready.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Appboy;
using Appboy.Models;
using Appboy.Models.InAppMessage;
using JetBrains.Annotations;
using NLog;
using UnityEngine;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;
using Sydenor.UI.Braze.Data;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Braze
{
    public class BrazeMobileAdapter : IBrazeAdapter
    {
        private const string BrazeGameObjectName = "BrazeMobileCallback";
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        private BrazeAdapterState state;

        /// <summary>
        /// Stays null until InitializeSdk finds the component; State changes are copied into it
        /// only after that.
        /// </summary>
        [CanBeNull] private BrazeMobileCallback brazeCallback;

        // message id (usually Trigger ID) and original JSON as string
        private readonly Dictionary<string, string> originalJson = new Dictionary<string, string>();

        #region IBrazeAdapter

        public event EventHandler<InAppMessageEventArgs> InAppMessageReceived;
        public event EventHandler<BrazeAdapterStateEventArgs> StateChanged;

        public BrazeAdapterState State
        {
            get => state;

            private set
            {
                if (state != value)
                {
                    state = value;
                    if (brazeCallback != null)
                    {
                        brazeCallback.State = value;
                    }

                    StateChanged?.Invoke(this, new BrazeAdapterStateEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Moves to Initializing and then to Ready or InitializationFailed within this one call, so
        /// subscribers starting from Undefined see two StateChanged events.
        /// </summary>
        public void InitializeSdk([NotNull] BrazeSdkSettingsData settings)
        {
            State = BrazeAdapterState.Initializing;

            // GameObject.Find returns only active objects, so an inactive callback object counts
            // as missing.
            var gameObjectWithBrazeCallback = GameObject.Find(BrazeGameObjectName);

            if (gameObjectWithBrazeCallback != null)
            {
                brazeCallback = gameObjectWithBrazeCallback.GetComponent<BrazeMobileCallback>();
            }

            if (brazeCallback == null)
            {
                Log.Warn($"Component {BrazeGameObjectName} has not been found in GameObject {BrazeGameObjectName} in MainScene.");
                State = BrazeAdapterState.InitializationFailed;
                return;
            }


            // Subscribes before setting Ready, so messages that arrive from then on are not lost.
            brazeCallback.InAppMessageReceived += BrazeCallbackInAppMessageReceivedCallback;

            State = BrazeAdapterState.Ready;
            // Runs after State becomes Ready, so earlier queued messages are raised the same way
            // as live ones.
            TakePreLoadMessages();
        }

        public bool StartUserSession(string brazeUserId)
        {
            if (State != BrazeAdapterState.Ready)
            {
                return false;
            }

            AppboyBinding.ChangeUser(brazeUserId);
            
            return true;
        }

        public void WipeData()
        {
            // Unlike the logging calls, this does not check State.
            AppboyBinding.WipeData();
        }

        public void LogCustomEvent(string eventName, [CanBeNull] Dictionary<string, object> properties)
        {
            if (State != BrazeAdapterState.Ready)
            {
                return;
            }

            // A null or empty property map uses the overload without properties.
            if (properties == null || properties.Count == 0)
            {
                AppboyBinding.LogCustomEvent(eventName);
            }
            else
            {
                AppboyBinding.LogCustomEvent(eventName, properties);
            }
        }

        public void LogMessageImpression([NotNull] InAppMessageData message)
        {
            if (State != BrazeAdapterState.Ready)
            {
                return;
            }

            // A TriggerId with no stored JSON sends an empty JSON object instead.
            AppboyBinding.LogInAppMessageImpression(OriginalJson(message));
        }

        public void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button)
        {
            if (State != BrazeAdapterState.Ready)
            {
                return;
            }

            // Rebuilds the SDK message from the stored JSON; only immersive messages carry
            // buttons, so any other kind is ignored.
            if (!(InAppMessageFactory.BuildInAppMessage(OriginalJson(message)) is IInAppMessageImmersive inAppMessage))
            {
                return;
            }

            if (inAppMessage.Buttons != null && inAppMessage.Buttons.Count > 0)
            {
                // The click is logged by button Id on the rebuilt message, not on the
                // InAppMessageData.
                inAppMessage.LogButtonClicked(button.Id);
            }
        }

        public void CleanInAppMessage(InAppMessageData message)
        {
            // Removing a TriggerId that is not stored does nothing.
            originalJson.Remove(message.TriggerId);
        }

        #endregion

        #region Callbacks

        [UsedImplicitly]
        private void BrazeCallbackInAppMessageReceivedCallback(object sender, string message)
        {
            OnBrazeMobileSdkMessageReceived(message);
        }

        #endregion

        private void TakePreLoadMessages()
        {
            // we don't have to take this messages again
            if (brazeCallback.MessageQueue == null || brazeCallback.MessageQueue.Count == 0)
            {
                return;
            }

            // Messages are collected first and removed after the loop, because removing them
            // inside the foreach would modify the collection being enumerated.
            var messagesToRemove = new List<string>();
            foreach (var message in brazeCallback.MessageQueue)
            {
                OnBrazeMobileSdkMessageReceived(message);
                messagesToRemove.Add(message);
            }

            messagesToRemove.ForEach(message =>
            {
                brazeCallback.MessageQueue.Remove(message);
            });
        }

        private void OnBrazeMobileSdkMessageReceived([NotNull] string message)
        {
            var inAppMessageData = InAppMessageDataExtension.CreateFromMobileJson(message);
            // A TriggerId that is already stored keeps its first JSON and only produces a warning,
            // but the message is still raised.
            if (!originalJson.ContainsKey(inAppMessageData.TriggerId))
            {
                originalJson.Add(inAppMessageData.TriggerId, message);
            }
            else
            {
                Log.Warn($"The same inApp message with {nameof(InAppMessageData.TriggerId)}:{inAppMessageData.TriggerId} has been already received.");
            }

            InAppMessageReceived?.Invoke(this, new InAppMessageEventArgs(inAppMessageData));
        }

        private string OriginalJson(InAppMessageData message)
        {
            return !originalJson.TryGetValue(message.TriggerId, out var json) ? "{}" : json;
        }
    }
}
