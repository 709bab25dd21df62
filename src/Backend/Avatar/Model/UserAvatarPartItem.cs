/*
 * One part of the user's avatar as presented for selection: id, colour, title, category and a
 * locked flag.
 */
namespace Sydenor.Backend.Avatar.Model
{
    public class UserAvatarPartItem
    {
        public string Id { get; set; }
        public string Color { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public bool Locked { get; set; }
    }
}
