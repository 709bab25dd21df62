/*
 * A cache item that wraps AllAvatarPartsData, with constructors for new settings and for building
 * from an existing item.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.Avatar.Model
{
    public class PartDetailCacheItem : BasicCacheItem<AllAvatarPartsData>
    {
        public PartDetailCacheItem(SydenorCacheItemSettings itemSettings, AllAvatarPartsData value) : base(itemSettings, value)
        {
        }

        public PartDetailCacheItem(ISydenorCacheItem oldItem, AllAvatarPartsData value) : base(oldItem, value)
        {
        }
    }
}
