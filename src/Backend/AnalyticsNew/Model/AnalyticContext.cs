/*
 * A named analytic context with its parameters, schema version and the list of event names it
 * applies to.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.AnalyticsNew.Model
{
    public class AnalyticContext : IAnalyticItem
    {
        public string Name { get; set; }

        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

        public string Version { get; set; } = "1-0-0";

        public List<string> ApplyForEvents { get; set; } = new List<string>();

        /// <summary>
        /// Only Name counts for equality and the hash code. Two contexts with the same name but
        /// different parameters are equal, so a HashSet keeps just the first one.
        /// </summary>
        private bool Equals(AnalyticContext other)
        {
            return Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check keeps a subclass instance from ever equaling a base
            // AnalyticContext.
            return obj.GetType() == this.GetType() && Equals((AnalyticContext) obj);
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }
    }
}
