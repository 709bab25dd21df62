/*
 * An empty class with no members, so it carries no data.
 */
namespace Sydenor.Backend.Avatar
{
    public class AvatarGenderChangedMessage
    {
    }
}
