/*
 * Reuses the desktop career detail screen but provides no more-info navigation node.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerDetailScreenAppleTv : CareerDetailScreenDesktop
    {
        protected override Node GetMoreInfoNode()
        {
            return null;
        }
    }
}
