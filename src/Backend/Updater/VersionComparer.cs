/*
 * Orders dotted version strings part by part: parts that both parse as int compare numerically,
 * and all others compare as ordinal strings. The static Compare builds two instances and calls the
 * private CompareTo. That method returns 0 at once for identical strings, then walks the parts
 * both versions share and returns the first non-zero result. When every shared part matches,
 * forceAllParts decides whether the version with more parts counts as greater or the two count as
 * equal.
 */
using System;
using System.Linq;

namespace Sydenor.Backend.Updater
{
    public class VersionComparer : IComparable<VersionComparer>, IEquatable<VersionComparer>
    {
        private VersionComparer(string version)
        {
            // Null is rejected here, so every instance holds a string and Compare throws for a
            // null argument.
            Version = version ?? throw new ArgumentNullException(nameof(version), "Version can not be null");
        }

        private string Version { get; }

        public static int Compare(string version1, string version2, bool forceAllParts = true)
        {
            return new VersionComparer(version1).CompareTo(new VersionComparer(version2), forceAllParts);
        }

        private static string NullToEmpty(string s) => string.IsNullOrEmpty(s) ? "" : s;

        public int CompareTo(VersionComparer other)
        {
            return CompareTo(other, forceAllParts: true);
        }

        private int CompareTo(VersionComparer other, bool forceAllParts)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other), "Other version can not be null");
            }
            if (Equals(other))
            {
                return 0;
            }

            string[] thisParts = NullToEmpty(Version).Split('.');
            string[] otherParts = NullToEmpty(other.Version).Split('.');
            var shorterListLen = Math.Min(thisParts.Length, otherParts.Length);

            for (var i = 0; i < shorterListLen; i++)
            {
                int compared = ComparePart(thisParts[i], otherParts[i]);
                if (compared != 0)
                {
                    return compared;
                }
            }

            // With forceAllParts, "1.0" against "1.0.0" returns -1 because only the part count
            // differs; without it, they compare as 0.
            return !forceAllParts ? 0 : thisParts.Length.CompareTo(otherParts.Length);
        }

        public bool Equals(VersionComparer other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Version == other.Version;
        }

        private static int ComparePart(string thisPart, string otherPart)
        {
            int thisDigit, otherDigit;
            // Mixed parts such as "10" against "9a" fall through to ordinal comparison, where "10"
            // sorts before "9a".
            if (int.TryParse(thisPart, out thisDigit) && int.TryParse(otherPart, out otherDigit))
            {
                // Numeric parts are compared numerically, this is useful when numeric part of versions has different length, for example 1.8.0 and 1.10.0
                return thisDigit.CompareTo(otherDigit);
            }
            // Non numeric parts are compared as strings
            return string.Compare(thisPart, otherPart, StringComparison.Ordinal);
        }
    }
}
