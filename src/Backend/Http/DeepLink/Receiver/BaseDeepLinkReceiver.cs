using System;
using Caliburn.Micro;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    /// <summary>
    /// Base class for deep link receivers that could be used to push to outer world of this app given deep links
    /// such as <code>"com.sydenor://buy-subscription"</code>.
    /// Only <see cref="OnDeepLinkReceived"/> method is responsible for deep link receiving.
    /// </summary>
    public abstract class BaseDeepLinkReceiver : IDeepLinkReceiver
    {
        /// <summary>
        /// When receiver receive any deep link, will stored as a <see cref="string"/> 
        /// </summary>
        public string LastReceivedDeepLink { get; private set; }
        
        public event Action<string> DeepLinkReceived;

        /// <summary>
        /// Marshals to the UI thread so that subscribers and LastReceivedDeepLink are only touched
        /// there, whatever thread raised the link.
        /// </summary>
        protected void OnDeepLinkReceived(string absoluteUrl)
        {
            Execute.OnUIThread(() =>
            {
                // The link is stored before the event fires, so handlers that read
                // LastReceivedDeepLink see the link being delivered.
                LastReceivedDeepLink = absoluteUrl;
                DeepLinkReceived?.Invoke(absoluteUrl);
            });
        }
    }
}
