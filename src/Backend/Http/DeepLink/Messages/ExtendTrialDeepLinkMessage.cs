/*
 * Deep link message for extend-trial that requires a non-blank campaign-id query parameter and
 * keeps it as a string.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class ExtendTrialDeepLinkMessage :
        BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "extend-trial";
        private const string CampaignIdParameterCaption = "campaign-id";
        
        public string CampaignId { get; }

        public ExtendTrialDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
            // A value that is absent, empty or whitespace counts as missing, so the constructor
            // throws and no message is built.
            if (!TryGetParameter(ParseParametersFromUri(uri), CampaignIdParameterCaption, out string campaignId))
            {
                throw new ArgumentException(
                    $"Cannot process deeplink: '{uri.Host}'. Missing parameter: " +
                    $"'{CampaignIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            CampaignId = campaignId;
        }
    }
}
