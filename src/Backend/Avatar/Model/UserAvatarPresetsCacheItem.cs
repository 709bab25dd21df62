/*
 * An internal cache item that wraps UserAvatarPresetsData and can be built from new settings or
 * from an existing item.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Avatar.Model
{
    internal class UserAvatarPresetsCacheItem : BasicCacheItem<UserAvatarPresetsData>
    {
        public UserAvatarPresetsCacheItem(SydenorCacheItemSettings itemSettings, UserAvatarPresetsData value) : base(itemSettings, value)
        {
        }

        public UserAvatarPresetsCacheItem(ISydenorCacheItem oldItem, UserAvatarPresetsData value) : base(oldItem, value)
        {
        }
    }
}
