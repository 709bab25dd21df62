/*
 * Unit system choice: Metric, the zero default, or English.
 */
namespace PeldaRia.Utils.Units
{
    public enum UnitSystem
    {
        Metric,
        English
    }
}
