using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Picks ids for riders added on the device.
    /// </summary>
    public static class IdGenerator
    {
        /// <summary>
        /// The lowest id from start upwards that is not among the used ones.
        /// </summary>
        public static int GenerateId(IEnumerable<int> usedIds, int start = 1)
        {
            var used = new HashSet<int>(usedIds ?? Enumerable.Empty<int>());
            var id = start;
            while (used.Contains(id))
            {
                id++;
            }
            return id;
        }
    }
}
