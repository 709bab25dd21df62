/*
 * Keeps a list of bike gears sorted by ratio. The list is created lazily from a default set of two
 * drivetrains, and callers can add a gear with a new ratio or remove a given gear.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.DeviceSet
{
    public class GearSet
    {
        private const double gearsEpsilon = 0.01;
        private List<GearData> gears;
        public IEnumerable<GearData> Gears => gears ?? (gears = DefaultGears());

        public static List<GearData> DefaultGears()
        {
            var gears = new List<GearData>()
            {
                // 2X11
                new GearData(){ Front = 53, Rear = 11 },
                new GearData(){ Front = 50, Rear = 10 },
                new GearData(){ Front = 50, Rear = 11 },
                new GearData(){ Front = 50, Rear = 12 },
                new GearData(){ Front = 50, Rear = 13 },
                new GearData(){ Front = 50, Rear = 14 },
                new GearData(){ Front = 50, Rear = 15 },
                new GearData(){ Front = 50, Rear = 17 },
                new GearData(){ Front = 50, Rear = 19 },
                new GearData(){ Front = 50, Rear = 23 },
                // 2X12
                new GearData(){ Front = 34, Rear = 11 },
                new GearData(){ Front = 34, Rear = 12 },
                new GearData(){ Front = 34, Rear = 13 },
                new GearData(){ Front = 34, Rear = 14 },
                new GearData(){ Front = 34, Rear = 15 },
                new GearData(){ Front = 34, Rear = 17 },
                new GearData(){ Front = 34, Rear = 19 },
                new GearData(){ Front = 34, Rear = 21 },
                new GearData(){ Front = 34, Rear = 23 },
                new GearData(){ Front = 34, Rear = 25 },
                new GearData(){ Front = 34, Rear = 27 },
                new GearData(){ Front = 34, Rear = 30 },
                new GearData(){ Front = 34, Rear = 34 },
            };

            // Ascending by ratio, so 34/34 (1.0) comes first and 50/10 (5.0) last.
            gears.Sort();

            return gears;
        }

        public bool AddGear(GearData gear)
        {
            // Reading Gears creates the default list first, so gears is set before the Add below.
            // A gear whose ratio equals an existing one is refused whatever its tooth counts; for
            // example, 25/5 is refused because 50/10 is present.
            if(Gears.Any(g => g.CompareTo(gear) == 0))
                return false;

            gears.Add(gear);
            gears.Sort();
            return true;
        }

        public void RemoveGear(GearData gear)
        {
            (gears ?? (gears = DefaultGears())).Remove(gear);
        }
    }
}
