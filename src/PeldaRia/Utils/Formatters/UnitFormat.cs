/*
 * Two unit formatting styles; Style1 is the zero default.
 */
namespace PeldaRia.Utils.Formatters
{
    public enum UnitFormat
    {
        Style1,
        Style2
    }
}
