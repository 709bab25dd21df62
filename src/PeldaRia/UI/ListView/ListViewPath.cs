/*
 * Identifies a row by section and row number as a mutable value type compared field by field.
 * MinValue, with both fields at int.MinValue, stands for no row.
 */
using System;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// Place of a row in a list: its section and its row within the section.
    /// </summary>
    public struct ListViewPath : IEquatable<ListViewPath>
    {
        /// <summary>
        /// Path of no row.
        /// </summary>
        public static readonly ListViewPath MinValue = new ListViewPath(int.MinValue, int.MinValue);

        /// <summary>
        /// Public mutable fields; since the type is a struct, changing one on a copy leaves the
        /// original unchanged.
        /// </summary>
        public int section;
        public int row;

        public ListViewPath(int section, int row)
        {
            this.section = section;
            this.row = row;
        }

        public static bool operator ==(ListViewPath a, ListViewPath b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ListViewPath a, ListViewPath b)
        {
            return !a.Equals(b);
        }

        public bool Equals(ListViewPath other)
        {
            return section == other.section && row == other.row;
        }

        public override bool Equals(object obj)
        {
            return obj is ListViewPath other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, so (1, 2) hashes to 397 ^ 2 = 399. Equal paths
            // always share a hash.
            return section * 397 ^ row;
        }

        public override string ToString()
        {
            // Formats as "(section, row)", for example "(0, 3)".
            return $"({section}, {row})";
        }
    }
}
