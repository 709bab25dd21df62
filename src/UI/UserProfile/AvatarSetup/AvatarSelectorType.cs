/*
 * Numbered from Preset as zero, so Jersey is 2 here but 0 in PartType.
 */
namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public enum AvatarSelectorType
    {
        Preset,
        BodyType,
        Jersey,
        Bibs,
        Helmet,
        Shoes,
        Glasses,
        Gloves,
        Socks,
        Watch,
        Wheels,
        Frame,
        Hair
    }
}
