/*
 * Fields for a list entry of avatar setup options: id, icon URL, title, description, ownership, an
 * optional price and available colours.
 */
namespace Sydenor.Backend.Avatar.Model
{
    public interface IAvatarSetupListData
    {
        public string Id { get; set; }
        public string IconUrl { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Owned { get; set; }
        /// <summary>
        /// Price is nullable, so an entry can have no price.
        /// </summary>
        public int? Price { get; set; }
        public AvatarColorsData AvailableColors { get; set; }
    }
}
