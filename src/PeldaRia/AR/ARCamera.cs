#if UNITY_ANDROID

using UnityEngine;
#endif

namespace PeldaRia.AR
{
    public static class ARCamera
    {
        static readonly int cullingMask;
        
        static ARCamera()
        {
            cullingMask = 0;
            for (int i=9; i<32; i++)
            {
                cullingMask += 1 << i;
            }
        }
        
        public static int CullingMask => cullingMask;
    }
}
