using PeldaRia.Utils;
using UnityEngine;

namespace PeldaRia.Configurations
{
    internal static class BuildConfigIni
    {
        public const string Debug =
#if DEVELOPMENT_BUILD
            @"
true
";
#else
        @"
false
";
#endif
    }
}
