/*
 * Treats an attribute as local-only when its id is outside 1 to 100, so None (0) and PowerBalance
 * (101) qualify.
 */
namespace Sydenor.Backend
{
    public static class SydenorAttributeExtension
    {
        const int MinGlobalsAttribute = 1;
        const int MaxGlobalAttribute = 100;
        
        public static bool IsLocalOnly(this SydenorAttribute thiz)
        {
            return (int)thiz < MinGlobalsAttribute || (int)thiz > MaxGlobalAttribute;
        }
    }
}
