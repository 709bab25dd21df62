/*
 * Converts an avatar selector category into the part type with the same name, with one case per
 * selector value.
 */
using System;
using PeldaRia.Assetbundles;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
  public static class SelectorTypeExtension
  {
    public static PartType ToPartType(this AvatarSelectorType selectorType)
    {
      switch (selectorType)
      {
        case AvatarSelectorType.BodyType:
          return PartType.BodyType;
        case AvatarSelectorType.Frame:
          return PartType.Frame;
        case AvatarSelectorType.Hair:
          return PartType.Hair;
        case AvatarSelectorType.Jersey:
          return PartType.Jersey;
        case AvatarSelectorType.Bibs:
          return PartType.Bibs;
        case AvatarSelectorType.Helmet:
          return PartType.Helmet;
        case AvatarSelectorType.Glasses:
          return PartType.Glasses;
        case AvatarSelectorType.Gloves:
          return PartType.Gloves;
        case AvatarSelectorType.Socks:
          return PartType.Socks;
        case AvatarSelectorType.Shoes:
          return PartType.Shoes;
        case AvatarSelectorType.Wheels:
          return PartType.Wheels;
        case AvatarSelectorType.Watch:
          return PartType.Watch;
        // Any selector value without a case here throws instead of falling back to a default part.
        // That includes a value added to the enum later or an undefined integer cast to the enum.
        default:
          throw new ArgumentOutOfRangeException(nameof(selectorType), selectorType, null);
      }
    }
  }
}
