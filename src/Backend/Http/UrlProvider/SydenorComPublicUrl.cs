namespace Sydenor.Backend.Http.UrlProvider
{
    /// <summary>
    /// Describes url of page on the Sydenor.com site. Only URLs related to public,
    /// unauthenticated pages should be placed here
    /// </summary>
    public enum SydenorComPublicUrl
    {
        /// <summary>
        /// Has the same members as SydenorComAuthenticatedUrl, plus PasswordReset.
        /// </summary>
        PasswordReset,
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
