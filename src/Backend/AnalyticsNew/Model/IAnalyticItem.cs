/*
 * Describes an analytic item by name, a string-keyed object parameter map and a version, all
 * settable.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.AnalyticsNew.Model
{
    public interface IAnalyticItem
    {
        string Name { get; set; }
        Dictionary<string, object> Parameters { get; set; }
        string Version { get; set; }
    }
}
