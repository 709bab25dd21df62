/*
 * Categories start at 1, so an unset default zero matches none of them.
 */
namespace PeldaRia.AR
{
    public enum ARModelCategory
    {
        Body = 1,
        Helm = 2,
        Glasses = 3,
        Boots = 4,
        Bike = 5,
    }
}
