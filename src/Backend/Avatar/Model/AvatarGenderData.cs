/*
 * Wire model for one gender entry; its slug is later used as the gender code and converted to a
 * UserGender value.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarGenderData
    {
        [DataMember(Name = "id")] public string Id { get; set; }
        [DataMember(Name = "slug")] public string Slug { get; set; }
        [DataMember(Name = "title")] public string Title { get; set; }
        [DataMember(Name = "iconUrl")] public string IconUrl { get; set; }
    }
}
