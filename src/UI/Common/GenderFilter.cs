/*
 * Gender filter, All by default as the zero value.
 */
namespace Sydenor.UI.Common
{
    public enum GenderFilter
    {
        All,
        Men,
        Women
    }
}
