/*
 * Deep-copy helpers for an avatar setup and its parts, so changes made to a copy never reach the
 * source's part list or part objects; a null source returns null.
 */
using System.Linq;

namespace Sydenor.Backend.Avatar.Model
{
    public static class AvatarModelExtension
    {
        public static UserAvatarSetup DeepCopy(this UserAvatarSetup source)
        {
            if (source == null)
            {
                return null;
            }

            // Requires source.Parts to be non-null; each part is copied through the AvatarPart
            // overload, which turns a null entry into null.
            return new UserAvatarSetup
            {
                PresetId = source.PresetId,
                Parts = source.Parts.Select(p => p.DeepCopy()).ToList()
            };
        }

        public static AvatarPart DeepCopy(this AvatarPart source)
        {
            if (source == null)
            {
                return null;
            }

            return new AvatarPart()
            {
                Id = source.Id,
                Category = source.Category,
                Color = source.Color,
                Locked = source.Locked
            };
        }
    }
}
