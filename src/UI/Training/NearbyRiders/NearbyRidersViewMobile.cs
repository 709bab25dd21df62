/*
 * Mobile variant of the rider panel: four rows at UI scale 1.0, three at 1.1, and two at 1.2 or
 * 1.3. Scales are matched exactly, so every other value, such as 1.5, gets the default four.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewMobile : NearbyRidersViewBase
    {
        #region Properties and fields

        protected override int DefaultItemDisplayLimit => 4;

        #endregion

        #region Public Methods

        public override int GetItemDisplayLimit(float globalScale)
        {
            switch (globalScale)
            {
                case 1.0f:
                    return DefaultItemDisplayLimit;
                case 1.1f:
                    return DefaultItemDisplayLimit - 1;
                case 1.2f:
                case 1.3f:
                    return DefaultItemDisplayLimit - 2;
                default:
                    return DefaultItemDisplayLimit;
            }
        }

        #endregion
    }
}
