using System;

namespace Sydenor.Backend.Http.DeepLink
{
    /// <summary>
    /// Handles incoming deep links and can hold one link back until the app is ready to open it.
    /// </summary>
    public interface IDeepLinkProcessor
    {
        bool HasPendingDeepLink { get; }

        Uri PendingDeepLink { get; }

        /// <summary>
        /// Returns false when the link could not be handled right away.
        /// </summary>
        bool ProcessDeepLink(Uri uri);

        bool ProcessPendingDeepLink();
        
        /// <summary>
        /// Raised for links that have to be opened by the app itself rather than handled here.
        /// </summary>
        event Action<Uri> ExternalDeepLinkReceived;
        
        /// <summary>
        /// Deep link that cannot be directly handled but requires further handling by the app.
        /// Example of this is a deep link that's opened before Initial screen is finished and SydenorApp initialization is done
        /// so we store it and wait for the request to opening of this link to come after that moment via <see cref="ExternalDeepLinkReceived"/>
        /// </summary>
        /// <see cref="DeepLinkProcessor"/> <seealso cref="HasPendingDeepLink"/>
        void DiscardPendingDeepLink();
    }
}
