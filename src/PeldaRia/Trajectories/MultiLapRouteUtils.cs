namespace PeldaRia.Trajectories
{
    /// <summary>
    /// Distances on a route ridden several laps in a row.
    /// </summary>
    public static class MultiLapRouteUtils
    {
        /// <summary>
        /// Where on the lap a distance along the whole ride falls: 2500 m on 1000 m laps is
        /// 500 m into the third lap. Distances before the start, and laps of no length, are left
        /// as they are.
        /// </summary>
        public static double GetLapDistance(double routeDistance, double lapLength)
        {
            if (routeDistance <= 0 || lapLength <= 0)
            {
                return routeDistance;
            }

            return routeDistance % lapLength;
        }
    }
}
