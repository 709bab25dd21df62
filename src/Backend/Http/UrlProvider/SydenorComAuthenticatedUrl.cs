namespace Sydenor.Backend.Http.UrlProvider
{
    /// <summary>
    /// Describes url of page on the Sydenor.com site which user needs to be authenticated to open
    /// </summary>
    public enum SydenorComAuthenticatedUrl
    {
        /// <summary>
        /// Pages that need a signed-in user; see SydenorComPublicUrl for the pages that do not.
        /// </summary>
        Account,
        Subscription,
        SubscriptionCheckout,
        DeactivateAccount,
        ChallengeDetails,
        ConnectedApps,
        EventDetail,
        Activities,
        Career
    }
}
