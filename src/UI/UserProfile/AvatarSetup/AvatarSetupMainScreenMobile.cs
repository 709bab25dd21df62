/*
 * Mobile avatar setup screen; inherits all behaviour from AvatarSetupMainScreenBase unchanged.
 */
namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenMobile : AvatarSetupMainScreenBase
    {
        
    }
}
