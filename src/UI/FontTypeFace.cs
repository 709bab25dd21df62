/*
 * Font spacing choice: Proportional as zero or Monospaced.
 */
namespace Sydenor.UI
{
    public enum FontTypeFace
    {
        Proportional,
        Monospaced
    }
}
