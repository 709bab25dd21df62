/*
 * Three horizontal alignments; Left is the zero default.
 */
namespace PeldaRia.UI
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
    }
}
