/*
 * Screen controller with no members that ChallengeDetailWebScreen adds in Awake; it gets all its
 * behavior from AppScreenController.
 */
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengeDetailWebScreenController : AppScreenController
    {
    }
}
