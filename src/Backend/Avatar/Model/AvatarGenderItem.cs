/*
 * View model for a gender whose equality and hash depend on Id alone, so two items with the same
 * Id but different titles compare equal and collapse into one entry in hash sets.
 */
using Sydenor.Backend.User;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarGenderItem
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public string IconUrl { get; set; }
        public UserGender Gender { get; set; }

        private bool Equals(AvatarGenderItem other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a subclass instance never equals a base instance, even
            // when both have the same Id.
            if (obj.GetType() != GetType()) return false;
            return Equals((AvatarGenderItem) obj);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, and two items with null Ids are equal, because null == null.
            return Id?.GetHashCode() ?? 0;
        }
    }
}
