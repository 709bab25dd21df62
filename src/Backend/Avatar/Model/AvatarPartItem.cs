/*
 * Holds one avatar part as shown in a setup list: display texts, asset id, category, colours,
 * ranks, price and ownership. Equality and hashing look only at Id, so two items with the same Id
 * but different titles or prices count as equal in sets and dictionaries.
 */
namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarPartItem: IAvatarSetupListData
    {
        public string Id { get; set; }
        public string IconUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Gender { get; set; }
        public string PartAssetId { get; set; }
        public string Category { get; set; }
        public AvatarColorsData AvailableColors { get; set; }
        public int WeightRank { get; set; }
        public int AeroRank { get; set; }
        public bool HasPhysicalProperties { get; set; }
        public int? Price { get; set; }
        public bool Owned { get; set; }
        
        private bool Equals(AvatarPartItem other)
        {
            return Id == other.Id;
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The GetType check means an instance of a subclass never equals a base instance, even
            // when the Ids match.
            return obj.GetType() == this.GetType() && Equals((AvatarPartItem) obj);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, and two items that both have a null Id compare as equal.
            return Id?.GetHashCode() ?? 0;
        }
    }
}
