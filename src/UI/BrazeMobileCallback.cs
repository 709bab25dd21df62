/*
 * Receives in-app message and authentication-failure callbacks as strings, and logs each one to
 * both the class logger and the Unity console. Messages go out through InAppMessageReceived only
 * while State is Ready. Otherwise they are appended to the public MessageQueue, which nothing here
 * drains.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI.Controller;
using Sydenor.UI.Braze;
using UnityEngine;

namespace Sydenor.UI {
    public class BrazeMobileCallback : MonoBehaviourWithLog {
        public event EventHandler<string> InAppMessageReceived;
        /// <summary>
        /// Holds messages that arrived before State became Ready, in arrival order. Nothing in this
        /// class removes entries.
        /// </summary>
        public readonly List<string> MessageQueue = new();
        public BrazeAdapterState State { get; set; }
        
        void Start() {
        }

        public void InAppMessageReceivedCallback(string message) {
            log.Debug("SydenorMobile:Braze new InApp message:" + message);
            Debug.Log("SydenorMobile:Braze new InApp message:" + message);
            
            // Any state other than Ready queues the message instead of raising the event, so it is
            // not lost while no handler can take it.
            if (State == BrazeAdapterState.Ready) {
                InAppMessageReceived?.Invoke(this, message);
            }
            else {
                MessageQueue.Add(message);
            }
        }

        public void SdkAuthenticationFailureCallback(string message) {
            // Failures are only logged; State and the queue are left unchanged.
            log.Error("SydenorMobile:Braze SdkAuthenticationFailureCallback: " + message);
            Debug.LogError("SydenorMobile:Braze SdkAuthenticationFailureCallback: " + message);
        }
    }
}
