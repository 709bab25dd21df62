/*
 * Builds or edits a UserAvatarSetup by chaining calls that change one setup held inside the
 * builder. A preset replaces every part. WithChangedPart swaps out whatever part sits in the same
 * category, while WithPart only appends.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Avatar.Model
{
    public class UserAvatarSetupBuilder
    {
        private readonly UserAvatarSetup setup;

        public UserAvatarSetupBuilder()
        {
            setup = new UserAvatarSetup();
        }

        public UserAvatarSetupBuilder(UserAvatarSetup source)
        {
            // The builder edits source.DeepCopy() rather than the setup that was passed in.
            setup = source.DeepCopy();
        }

        public UserAvatarSetup Build()
        {
            // Build returns the same instance every time, so later With calls also change a setup
            // that was already built.
            return setup;
        }

        public UserAvatarSetupBuilder WithPreset(AvatarPresetData preset)
        {
            setup.PresetId = preset.Id;
            setup.Parts = preset.Parts.Select(x => x.DeepCopy()).ToList();
            return this;
        }
        
        public UserAvatarSetupBuilder WithParts(List<AvatarPart> parts)
        {
            // The caller's list is stored as is, so later WithPart or WithChangedPart calls change
            // that same list.
            setup.Parts = parts;
            return this;
        }

        public UserAvatarSetupBuilder WithPart(AvatarPart part)
        {
            // Nothing is removed here, so this call can leave two parts in one category.
            setup.Parts.Add(part);
            return this;
        }

        public UserAvatarSetupBuilder WithChangedPart(AvatarPart part)
        {
            // Every part in the same category is removed first. For example, parts in the
            // categories hair, hair and shirt plus a new hair part end up as shirt and the new
            // hair part.
            setup.Parts.RemoveAll(x => x.Category == part.Category);
            setup.Parts.Add(part.DeepCopy());
            return this;
        }

        public UserAvatarSetupBuilder WithChangedPart(UserAvatarPartItem part)
        {
            return WithChangedPart(new AvatarPart
            {
                Category = part.Category,
                Color = part.Color,
                Id = part.Id
            });
        }

        public UserAvatarSetupBuilder WithChangedParts(List<UserAvatarPartItem> parts)
        {
            foreach (var part in parts)
            {
                WithChangedPart(part);
            }

            return this;
        }
    }
}
