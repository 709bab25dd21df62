/*
 * Mobile variant that uses the base career screen unchanged.
 */
namespace Sydenor.UI.UserProfile.Career 
{
    public class CareerDetailScreenMobile : CareerDetailScreenBase
    {
    }
}
