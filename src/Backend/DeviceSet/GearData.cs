/*
 * Holds front and rear tooth counts and orders gears by the ratio Front/Rear, without division:
 * comparing 50/10 with 53/11 compares 550 with 530, so 50/10 is larger.
 */
using System;

namespace Sydenor.Backend.DeviceSet
{
    public class GearData : IComparable<GearData>
    {
        public const int MinFrontTeethCount = 1;
        public const int MinRearTeethCount = 1;

        public int Front;
        public int Rear;

        public double Ratio => (double) Front / Rear;
        public int CompareTo(GearData obj)
        {
            return (Front * obj.Rear).CompareTo(obj.Front * Rear);
        }
    }
}
