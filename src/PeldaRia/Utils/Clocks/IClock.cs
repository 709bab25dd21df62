/*
 * Clock abstraction whose Now is a TimeSpan rather than a date.
 */
using System;
using NodaTime;

namespace PeldaRia.Utils.Clocks
{
    public interface IClock
    {
        TimeSpan Now{ get; }
    }
}
