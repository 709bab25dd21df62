/*
 * Turns a com.sydenor URI into the matching deep link message object, chosen by its host. After
 * the scheme check, the lowercased host selects one of ten message classes. Each constructor
 * checks the host again and reads its own query parameters, so an ArgumentException for a missing
 * or non-integer parameter comes out of ResolveDeepLink unchanged. A host that matches no case
 * also raises ArgumentException, with Source set to the interface name.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Http.DeepLink.Messages;
using System;

namespace Sydenor.Backend.Http.DeepLink.Resolver
{
    /// <summary>
    /// Resolver that is able to use deep link url (e.q.: <code>"com.sydenor://buy-subscription"</code>) to provide <see cref="IDeepLinkMessage"/> 
    /// that can be processed by thhe app (at least in theory, there can be custom handling for specified deep link message)
    /// </summary>
    [UsedImplicitly]
    public class SydenorDeepLinkResolver : IDeepLinkResolver
    {
        public string DeepLinkScheme => BaseSydenorDeepLinkMessage.SydenorUriScheme;

        public bool IsSupportedDeepLink(Uri uri)
        {
            // IsAbsoluteUri is tested before Scheme because Uri.Scheme throws on a relative URI;
            // short-circuit evaluation keeps that read from happening.
            return uri != null && uri.IsAbsoluteUri && uri.Scheme == DeepLinkScheme;
        }

        public IDeepLinkMessage ResolveDeepLink(Uri uri)
        {
            // Null gets its own ArgumentNullException here; IsSupportedDeepLink would otherwise
            // just report it as unsupported.
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            if (!IsSupportedDeepLink(uri))
            {
                throw new ArgumentException("Cannot process deeplink if url is not a sydenor deeplink: " + uri.OriginalString)
                {
                    Source = nameof(IDeepLinkResolver)
                };
            }

            string host = uri.Host;
            // The case labels are lowercase constants, so the host is lowercased before the
            // switch.
            host = host.ToLower();

            switch (host)
            {
                case BuySubscriptionDeepLinkMessage
                    .UriHostAction:
                    return new BuySubscriptionDeepLinkMessage(uri);
                case StartRouteDeepLinkMessage
                    .UriHostAction:
                    return new StartRouteDeepLinkMessage(uri);
                case StartWorkoutDeepLinkMessage
                    .UriHostAction:
                    return new StartWorkoutDeepLinkMessage(uri);
                case SetRouteCategoryDeepLinkMessage
                    .UriHostAction:
                    return new SetRouteCategoryDeepLinkMessage(uri);
                case SetEventDeepLinkMessage
                    .UriHostAction:
                    return new SetEventDeepLinkMessage(uri);
                case ExtendTrialDeepLinkMessage
                    .UriHostAction:
                    return new ExtendTrialDeepLinkMessage(uri);
                case OpenAppDeepLinkMessage
                    .UriHostAction:
                    return new OpenAppDeepLinkMessage(uri);
                case ShowTrainingPlanDeepLinkMessage
                    .UriHostAction:
                    return new ShowTrainingPlanDeepLinkMessage(uri);
                case ShowWorkoutsDeepLinkMessage
                    .UriHostAction:
                    return new ShowWorkoutsDeepLinkMessage(uri);
                case ShowGarageDeepLinkMessage
                    .UriHostAction:
                    return new ShowGarageDeepLinkMessage(uri);
                // Any host not listed above ends here.
                default:
                    throw new ArgumentException("Cannot process deeplink: '" + host + "' does not map to any of supported deep link action")
                    {
                        Source = nameof(IDeepLinkResolver)
                    };
            }
        }
    }
}
