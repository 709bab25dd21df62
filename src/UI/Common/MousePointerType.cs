/*
 * Pointer shape choices: Default, Hand and Sanduhr; Default is zero.
 */
namespace Sydenor.UI.Common
{
    public enum MousePointerType
    {
        Default,
        Hand,
        Sanduhr
    }
}
