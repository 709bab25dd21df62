using System;
using UnityEngine;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    /// <summary>
    /// Default implementation of: <see cref="BaseDeepLinkReceiver"/> that is using subscription on <see cref="Application.deepLinkActivated"/> so could catch any
    /// deeplink applicable to this system or already running app.
    /// </summary>
    public class BasicDeepLinkReceiver : BaseDeepLinkReceiver, IDisposable
    {
        public BasicDeepLinkReceiver()
        {
            // The handler is subscribed before the launch URL is replayed. The launch link is then
            // delivered through the same path as links arriving later.
            Application.deepLinkActivated += OnDeepLinkReceived;
            if(!string.IsNullOrEmpty(Application.absoluteURL))
            {
                // absoluteURL holds the link the app was started with; it is empty when the app
                // started without one.
                OnDeepLinkReceived(Application.absoluteURL);
            }
        }

        public void Dispose()
        {
            Application.deepLinkActivated -= OnDeepLinkReceived;
        }
    }
}
