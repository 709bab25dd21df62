/*
 * Cache entry type that holds an array of personal record data; one constructor builds it from
 * item settings, the other from an existing cache item, and both hand their arguments unchanged to
 * the base class.
 */
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.PersonalRecords.Model.DataContainer;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.PersonalRecords.Cache
{
    public class PersonalRecordsCacheItem : BasicCacheItem<PersonalRecordData[]>
    {
        public PersonalRecordsCacheItem(SydenorCacheItemSettings itemSettings, PersonalRecordData[] value)
            : base(itemSettings, value)
        {

        }
 
        public PersonalRecordsCacheItem(ISydenorCacheItem oldItem, PersonalRecordData[] value)
            : base(oldItem, value)
        {
        }
    }
}
