/*
 * Two map display modes, Line and BoundingBox; Line is the zero default.
 */
namespace PeldaRia.Map
{
    public enum MapMode
    {
        Line,
        BoundingBox
    }
}
