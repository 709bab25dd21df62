/*
 * Cache item holding the full gender list; its two constructors forward to BasicCacheItem with
 * either new item settings or a previous cache item.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarGenderCacheItem : BasicCacheItem<AllAvatarGendersData>
    {
        public AvatarGenderCacheItem(SydenorCacheItemSettings itemSettings, AllAvatarGendersData value) : base(itemSettings, value)
        {
        }

        public AvatarGenderCacheItem(ISydenorCacheItem oldItem, AllAvatarGendersData value) : base(oldItem, value)
        {
        }
    }
}
