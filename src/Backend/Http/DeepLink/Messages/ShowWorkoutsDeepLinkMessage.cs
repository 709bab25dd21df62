/*
 * Deep link message for show-workouts, validated only by scheme and host in the base constructor;
 * it carries no parameters.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    /// <summary>
    /// Message for showing workout list.
    /// </summary>
    public class ShowWorkoutsDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-workouts";

        public ShowWorkoutsDeepLinkMessage(Uri uri) :
            base(UriHostAction, uri)
        {
        }
    }
}
