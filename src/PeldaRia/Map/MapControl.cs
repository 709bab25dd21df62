using System;
using Mapbox.Utils;
using UnityEngine;

namespace PeldaRia.Map
{
    /// <summary>
    /// A map of the area around a route. Positions are Web Mercator metres relative to the centre
    /// of the route's bounding box, divided by the zoom coefficient (metres per world unit of the
    /// chosen tile zoom), with north along +z. Tiles and terrain come from the map service; when it
    /// gives none, as offline, loading ends with no tiles and ElevationError set, and the map is
    /// flat.
    /// </summary>
    public class MapControl : MonoBehaviour
    {
        /// <summary>
        /// World units across one tile.
        /// </summary>
        private const double TileWorldSize = 100;

        private const double EarthRadius = 6378137;

        private const double TileSizeAtZoomZero = 2 * Math.PI * EarthRadius;

        private Vector2d centerMeters;
        private int zoom;

        /// <summary>
        /// True once tile loading has finished, whether or not tiles came.
        /// </summary>
        public bool TilesLoaded { get; private set; }

        /// <summary>
        /// True when no terrain heights could be loaded.
        /// </summary>
        public bool ElevationError { get; private set; }

        public TrajectoryTileProviderOptions Options { get; private set; }

        public static MapControl Create()
        {
            return new GameObject(nameof(MapControl)).AddComponent<MapControl>();
        }

        /// <summary>
        /// Frames the route; zoom -1 picks the largest zoom whose (dilation + 2) tiles span the
        /// route's longer side.
        /// </summary>
        public void Initialize(TrajectoryTileProviderOptions options, int zoom)
        {
            Options = options;
            var min = new Vector2d(double.MaxValue, double.MaxValue);
            var max = new Vector2d(double.MinValue, double.MinValue);
            var trajectory = options.trajectory;
            for (var i = 0; trajectory != null && i < trajectory.PointCount; i++)
            {
                var meters = ToMeters(trajectory.GetPointAt(i).latLon);
                min = new Vector2d(Math.Min(min.x, meters.x), Math.Min(min.y, meters.y));
                max = new Vector2d(Math.Max(max.x, meters.x), Math.Max(max.y, meters.y));
            }

            if (min.x > max.x)
            {
                min = new Vector2d(0, 0);
                max = new Vector2d(0, 0);
            }

            centerMeters = new Vector2d((min.x + max.x) / 2, (min.y + max.y) / 2);
            this.zoom = zoom >= 0 ? zoom : FitZoom(Math.Max(max.x - min.x, max.y - min.y), options.dilation);

            // No tile service answers here, so loading ends at once without tiles or terrain.
            ElevationError = true;
            TilesLoaded = true;
        }

        /// <summary>
        /// Metres of ground per world unit at the map's zoom.
        /// </summary>
        public float GetZoomCoeficient()
        {
            return (float)(TileSizeAtZoomZero / (1 << zoom) / TileWorldSize);
        }

        /// <summary>
        /// World position of a latitude (x) and longitude (y), on the map plane.
        /// </summary>
        public Vector3 GetWorldPosition(Vector2d latLon)
        {
            var meters = ToMeters(latLon);
            var coefficient = GetZoomCoeficient();
            return new Vector3((float)((meters.x - centerMeters.x) / coefficient), 0, (float)((meters.y - centerMeters.y) / coefficient));
        }

        /// <summary>
        /// Terrain height under a world position, or float.MinValue where the map has none.
        /// </summary>
        public float GetMapYForPoint(Vector3 position)
        {
            return float.MinValue;
        }

        /// <summary>
        /// Web Mercator metres: x east, y north.
        /// </summary>
        private static Vector2d ToMeters(Vector2d latLon)
        {
            var x = latLon.y * Math.PI / 180 * EarthRadius;
            var latitude = Math.Max(-85.05112878, Math.Min(85.05112878, latLon.x));
            var y = Math.Log(Math.Tan((90 + latitude) * Math.PI / 360)) * EarthRadius;
            return new Vector2d(x, y);
        }

        private static int FitZoom(double spanMeters, int dilation)
        {
            var tiles = dilation + 2;
            for (var z = 18; z > 0; z--)
            {
                if (TileSizeAtZoomZero / (1 << z) * tiles >= spanMeters)
                {
                    return z;
                }
            }

            return 0;
        }
    }

    /// <summary>
    /// The route drawn as a mesh over the map: a line through the points of the trajectory of the
    /// MapControl beside it (under the same parent), at the map's terrain height where it has one.
    /// MapBounds is the box the mesh covers, empty until it has vertices.
    /// </summary>
    public class MapTrajectoryMesh : MonoBehaviour
    {
        public Bounds MapBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
            }
        }

        /// <summary>
        /// Builds the line when the component is added beside the map.
        /// </summary>
        private void Awake()
        {
            var map = transform.parent.GetComponentInChildren<MapControl>();
            var trajectory = map.Options.trajectory;
            var vertices = new Vector3[trajectory.PointCount];
            var indices = new int[trajectory.PointCount];
            for (var i = 0; i < vertices.Length; i++)
            {
                var position = map.GetWorldPosition(trajectory.GetPointAt(i).latLon);
                var height = map.GetMapYForPoint(position);
                if (height != float.MinValue)
                {
                    position.y = height;
                }

                vertices[i] = position;
                indices[i] = i;
            }

            var mesh = new Mesh { vertices = vertices };
            mesh.SetIndices(indices, MeshTopology.LineStrip, 0);
            mesh.RecalculateBounds();
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            gameObject.AddComponent<MeshRenderer>();
        }
    }
}
