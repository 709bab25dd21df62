/*
 * Custom event with a name, full name and property dictionary.
 */
using System.Collections.Generic;

namespace Sydenor.UI.Braze.Data.CustomEvent
{
    public interface IBrazeCustomEvent
    {
        string Name { get; }
        string FullName { get; }
        Dictionary<string, object> Properties { get; }
    }
}
