/*
 * Hands out sequential event ids starting at 0, under a lock so that concurrent callers never
 * receive the same id.
 */
namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class BasicAnalyticsEventIdGenerator : IAnalyticsEventIdGenerator
    {
        private readonly object generatorLock;
        private uint eventId;

        public BasicAnalyticsEventIdGenerator()
        {
            generatorLock = new object();
            eventId = 0;
        }

        public uint GenerateEventId()
        {
            uint cid;
            lock (generatorLock)
            {
                // Post-increment returns the old value, so the first call gives 0 and the second
                // gives 1.
                cid = eventId++;
            }
            return cid;
        }
    }
}
