/*
 * Data-contract shapes for avatar catalog responses: genders, parts with an asset bundle bucket
 * address, presets, categories and category types. Each shape maps wire keys, given as DataMember
 * names, onto properties. Alongside them sits a cache item that wraps the preset list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AllAvatarGendersData
    {
        /// <summary>
        /// Starts as an empty list, so a newly constructed instance never has a null gender list.
        /// </summary>
        [DataMember(Name = "genders")] public List<AvatarGenderData> Genders { get; set; }= new List<AvatarGenderData>();
    }

    public class AllAvatarPartsData
    {
        [DataMember(Name = "assetBundlesBucketUrl")] public string BucketUrl { get; set; }
        [DataMember(Name = "parts")] public List<PartDetailData> Parts { get; set; } = new List<PartDetailData>();
    }

    /// <summary>
    /// Internal cache wrapper for the preset list; both constructors only forward to
    /// BasicCacheItem, one with new item settings and one with an existing cache item.
    /// </summary>
    class AllAvatarPresetsCacheItem : Cache.Model.BasicCacheItem<AllAvatarPresetsData>
    {
        public AllAvatarPresetsCacheItem(Cache.Model.SydenorCacheItemSettings itemSettings, AllAvatarPresetsData value) : base(itemSettings, value)
        {
        }

        public AllAvatarPresetsCacheItem(Cache.ISydenorCacheItem oldItem, AllAvatarPresetsData value) : base(oldItem, value)
        {
        }
    }

    public class AllAvatarPresetsData
    {
        [DataMember(Name = "presets")]
        public List<AvatarPresetData> Presets { get; set; } = new List<AvatarPresetData>();
    }

    public class AvatarCategoriesData
    {
        /// <summary>
        /// Unlike the list-based models, Categories has no initializer and stays null until it is
        /// assigned.
        /// </summary>
        [DataMember(Name = "categories")]
        public AvatarCategoryData[] Categories { get; set; }
    }

    public class AvatarCategoryData
    {
        /// <summary>
        /// The wire key "slug" is exposed here under the name Id.
        /// </summary>
        [DataMember(Name = "slug")] public string Id { get; set; }
        [DataMember(Name = "categoryType")] public string CategoryType { get; set; }
        [DataMember(Name = "title")] public string Title { get; set; }
    }

    public class AvatarCategoryTypeData
    {
        [DataMember(Name = "slug")]
        public string Id { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }
    }

    public class AvatarCategoryTypesData
    {
        [DataMember(Name = "categoryTypes")] public AvatarCategoryTypeData[] Types { get; set; }
    }
}
