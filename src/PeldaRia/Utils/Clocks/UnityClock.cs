using System;
using UnityEngine;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// A clock on Unity's real time since startup, which advances with the frames Unity runs.
    /// </summary>
    public sealed class UnityClock : IClock
    {
        public static readonly IClock ClockInstance = new UnityClock();

        private UnityClock()
        {
        }

        public TimeSpan Now => TimeSpan.FromSeconds(Time.realtimeSinceStartup);
    }
}
