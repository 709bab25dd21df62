using PeldaRia.Utils.Units;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Unit formatting called on the unit itself.
    /// </summary>
    public static class UnitExtensions
    {
        /// <summary>
        /// Same as UnitFormatter.FormatUnit: the unit's symbol, empty for a plain number.
        /// </summary>
        public static string FormatUnit(this Unit unit)
        {
            return UnitFormatter.FormatUnit(unit);
        }
    }
}
