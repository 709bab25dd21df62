using PeldaRia.Trajectories;

namespace PeldaRia.Map
{
    /// <summary>
    /// What a MapControl shows: the route, whether along the line or its bounding box, the tile
    /// style and cache, the extra tiles around the route (dilation) and whether tiles get colliders.
    /// </summary>
    public class TrajectoryTileProviderOptions
    {
        public string CachePath { get; set; }

        public int CacheId { get; set; }

        public ITrajectory trajectory;

        public MapMode mode;

        public string MapStyle { get; set; }

        public int dilation;

        public bool Colliders { get; set; }
    }
}
