/*
 * Supplies the riders panel height for desktop at each screen scale, from which RidersViewBase
 * derives the list height.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Dropdown;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;


namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewDesktop : RidersViewBase
    {
        public override float GetViewHeight()
        {
            // Scales must match exactly; a value not listed, such as 1.25, falls to the default of
            // 643, the same as scale 1. Higher scales get shorter panels, down to 386 at 1.5.
            switch (ScreenScale)
            {
                
                case (1f):
                    return 643f;
                case (1.1f):
                    return 555f;
                case (1.2f):
                    return 513f;
                case (1.3f):
                    return 467f;
                case (1.4f):
                    return 426f;
                case (1.5f):
                    return 386f;
                default: 
                    return 643f;
                    
            }
        }
    }
}
