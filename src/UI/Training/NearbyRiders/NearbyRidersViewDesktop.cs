/*
 * Desktop variant of the rider panel: nine rows at UI scale 1.0, dropping to 7, 6, 5, 4 and 3 rows
 * for scales 1.1 through 1.5. Scales are compared with exact float equality, so any other value,
 * such as 1.25, falls back to nine.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewDesktop : NearbyRidersViewBase
    {
        #region Properties and fields

        protected override int DefaultItemDisplayLimit => 9;

        #endregion

        #region Public Methods

        public override int GetItemDisplayLimit(float globalScale)
        {
            switch (globalScale)
            {
                case 1.0f:
                    return DefaultItemDisplayLimit;
                case 1.1f:
                    return DefaultItemDisplayLimit - 2;
                case 1.2f:
                    return DefaultItemDisplayLimit - 3;
                case 1.3f:
                    return DefaultItemDisplayLimit - 4;
                case 1.4f:
                    return DefaultItemDisplayLimit - 5;
                case 1.5f:
                    return DefaultItemDisplayLimit - 6;
                default:
                    return DefaultItemDisplayLimit;
            }
        }

        #endregion
    }
}
