/*
 * Shows the current route as a 3D map drawn by its own camera, with the route mesh, finish and
 * split gates, and screen-space pins for riders. SetData turns the route geometry into a
 * trajectory and starts the map. Update polls until the tiles are loaded, and then
 * InitializeAfterTilesLoaded stores one map position per route point, which GetMapPoint
 * interpolates by distance. Initialize and DeInitialize attach to the rider resolver and own the
 * pin container; each frame the pins are projected through the camera and swapped when the
 * followed rider changes. The camera either circles the map (zoom out) or trails the followed
 * rider (zoom in), and a one-second animation runs between the two.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sydenor;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.AR.RiderTitle;
using Sydenor.UI.Common;
using Sydenor.UI.Training.AltitudeChart;
using PeldaRia;
using PeldaRia.GeoMaths;
using PeldaRia.Map;
using PeldaRia.Trajectories;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Map
{
    public class RouteMapController : MonoBehaviourWithLog
    {
        /// <summary>
        /// Vertical exaggeration used as the map's y scale when elevation data is available;
        /// terrainFactor is set to 0 when it is not.
        /// </summary>
        private const float EffectiveTerrainFactor = 2.0f;

        /// <summary>
        /// Degrees per second added to MapRotation while the zoom-out camera runs; for example, 2
        /// gives one full turn in 180 seconds.
        /// </summary>
        public float MapRotationSpeed = 2.0f;
        public float ZoomInRotatation = 45.0f;
        public float MapAngleZoomIn = 45.0f;
        public float MapAngleZoomOut = 70.0f;
        public float CameraHeight = 100;
        public float ZoomInFOV = 50;
        public float ZoomOutFOV = 50;

        private MapControl map;
        public Action MapLoadedAction { get; set; }

        private Trajectory trajectory;
        private MapTrajectoryMesh trajectoryMesh;

        private RidersUpdateResolver updateResolver;

        /// <summary>
        /// Blend from flat (0) to full terrain (1) that Update applies to the map's y scale and
        /// offset; for the scale it is raised to at least 0.001.
        /// </summary>
        public float TerrainSimulation = 1.0f;
        private float terrainFactor = EffectiveTerrainFactor;

        /// <summary>
        /// Id of the route on show, or -1 when there is none; SetData uses it to skip rebuilding
        /// the same route.
        /// </summary>
        private int routeID = -1;

        /// <summary>
        /// One pin per rider Id. The pin's type also records its role: RiderPinView for a plain
        /// rider and other types for the followed rider or the group leader, which
        /// HandleFollowedRiderChange relies on.
        /// </summary>
        private readonly Dictionary<int, UIRect> riderPins = new();
        public int GroupLeaderUserId { get; set; } = -1;

        public float MapRotation = 0;
        /// <summary>
        /// Blend for the zoom-in camera between the trailing view (0) and a low view close to the
        /// route (1); Mathf.Lerp clamps it to that range.
        /// </summary>
        public float ZoomToVideoState = 0;

        /// <summary>
        /// Map-space position of each trajectory point in trajectory order. It stays empty until
        /// the tiles load, and GetMapPoint indexes it with trajectory indices, so its count must
        /// equal trajectory.PointCount.
        /// </summary>
        private List<Vector3> positions = new();

        public bool ZoomOutMode { get; set; }
        public IRouteRider FollowedRider { get; set; }

        /// <summary>
        /// Camera transition animations. All three are set together on a mode change and cleared
        /// together when the rotation one finishes, so a non-null rotAnimation means a transition
        /// is running.
        /// </summary>
        Vector3Animation rotAnimation = null;
        Vector3Animation posAnimation = null;
        FloatAnimation zoomAnimation = null;

        //--------------------------------------------------------------------------------------------------------------
        private bool currentZoomOutMode;

        /// <summary>
        /// Union of the tile colliders' bounds; its centre and width place the zoom-out camera.
        /// </summary>
        private Bounds mapBounds;

        /// <summary>
        /// Gate objects spawned for the current map, which DestroyMap removes.
        /// </summary>
        private List<GameObject> mapObjects = new();

        private UIRect mapPinsView;

        public Camera UnityCamera { get; private set; }

        //--------------------------------------------------------------------------------------------------------------
        private GameObject finishGatePrefab;
        /// <summary>
        /// New unlit materials carrying the gate textures, which replace the prefabs' own materials
        /// when the gates are spawned.
        /// </summary>
        private Material matFinishGateUnLit;

        private GameObject splitGatePrefab;
        private Material matSplitGateUnLit;
        /// <summary>
        /// Split points of the current route, copied by SetData and placed as gates once the tiles
        /// load; null when the route has none.
        /// </summary>
        private RouteDetailSplitData[] splits;

        //--------------------------------------------------------------------------------------------------------------
        private void Awake()
        {
            // The map gets its own camera on the map layer. Its culling mask stays at nothing
            // until InitializeAfterTilesLoaded, so nothing is drawn while tiles are still loading.
            var cameraGameObject = new GameObject("MapCamera");
            cameraGameObject.transform.parent = transform;
            cameraGameObject.layer = Layers.RoutePreviewMap;
            UnityCamera = cameraGameObject.AddComponent<Camera>();
            UnityCamera.orthographic = false;
            UnityCamera.cullingMask = LayerUtils.NothingMask;
            UnityCamera.aspect = 1.0f;
            UnityCamera.fieldOfView = 45;
            UnityCamera.clearFlags = CameraClearFlags.SolidColor;
            UnityCamera.backgroundColor = UnityEngine.Color.clear;
            UnityCamera.depth = -1;

            //--------------------------------------------------------------------------------------------------------------
            finishGatePrefab = Resources.Load<GameObject>("Models/Gate/FinishGate");

            matFinishGateUnLit = new Material(Shader.Find("Unlit/Texture"));
            matFinishGateUnLit.mainTexture = Resources.Load<Texture2D>("Models/Gate/gate01_finish_black_diffuse");

            splitGatePrefab = Resources.Load<GameObject>("Models/Gate/SplitGate");
            matSplitGateUnLit = new Material(Shader.Find("Unlit/Texture"));
            matSplitGateUnLit.mainTexture = Resources.Load<Texture2D>("Models/Gate/gate01_split_black_diffuse");
        }

        //--------------------------------------------------------------------------------------------------------------
        private void OnDisable()
        {
            // The pins sit on the training screen, not under this object, so they must be hidden
            // by hand; Update sets them back from the camera's enabled state.
            if (mapPinsView != null)
                mapPinsView.Active = false;
        }

        //--------------------------------------------------------------------------------------------------------------
        public void Initialize(RidersUpdateResolver updateResolver, UIScreen trainingScreen)
        {
            // Must run before DeInitialize, which unsubscribes from this same resolver.
            this.updateResolver = updateResolver;
            updateResolver.RiderAdded += UpdateResolver_RiderAdded;
            updateResolver.RiderRemoved += UpdateResolver_RiderRemoved;

            // The container is placed first among the training screen's children, and every pin is
            // created inside it.
            mapPinsView = UIRect.Create<UIRect>(trainingScreen.transform, "MapPins");
            mapPinsView.Position = new Vector2(0, 0);
            mapPinsView.SetAsFirstSibling();

            foreach (var rider in updateResolver.SortedRiders)
                CreateRiderPin(rider);
        }

        //--------------------------------------------------------------------------------------------------------------
        public void DeInitialize()
        {
            if (mapPinsView != null)
            {
                // Destroying the container also destroys every pin, since all of them are its
                // children, so the dictionary only needs clearing.
                Destroy(mapPinsView.gameObject);
                mapPinsView = null;
            }

            FollowedRider = null;
            riderPins.Clear();

            updateResolver.RiderAdded -= UpdateResolver_RiderAdded;
            updateResolver.RiderRemoved -= UpdateResolver_RiderRemoved;
        }

        //--------------------------------------------------------------------------------------------------------------
        private void UpdateResolver_RiderAdded(IRider rider)
        {
            // Riders that are not route riders get no pin.
            if (rider is IRouteRider r)
                CreateRiderPin(r);
        }

        //--------------------------------------------------------------------------------------------------------------
        private void UpdateResolver_RiderRemoved(int riderId)
        {
            if (riderPins.TryGetValue(riderId, out var riderPin))
            {
                riderPins.Remove(riderId);
                if (riderPin != null)
                    Destroy(riderPin.gameObject);
            }

            // Dropping the followed rider makes Update fall back to the zoom-out camera on the
            // next frame.
            if (FollowedRider != null && FollowedRider.Id == riderId)
                FollowedRider = null;
        }

        //--------------------------------------------------------------------------------------------------------------
        private UIRect CreateRiderPin(IRouteRider rider)
        {
            // A second pin for the same Id is refused, and this null return is why
            // RecreateRiderPin removes the old entry first.
            if (riderPins.ContainsKey(rider.Id))
                return null;

            // The role is checked in this order: the followed rider (compared by reference, as
            // both are interface values), then the group leader by UserId, else a plain pin. A
            // rider who is both followed and leader gets the main pin.
            var pin =
                (rider == FollowedRider)
                ? CreateMainRiderPin(rider)
                : (rider.UserId == GroupLeaderUserId)
                ? CreateGroupRideLeaderPin(rider)
                : CreateRouteRiderPin(rider);

            riderPins.Add(rider.Id, pin);
            return pin;
        }

        //--------------------------------------------------------------------------------------------------------------
        private UIRect CreateGroupRideLeaderPin(IRouteRider rider)
        {
            var pin = UIRect.Create<GroupRideLeaderPinView>(mapPinsView.transform, null);
            pin.SetColor(rider.UserColor);

            return pin;
        }

        //--------------------------------------------------------------------------------------------------------------
        private UIRect CreateMainRiderPin(IRouteRider rider)
        {
            var pin = UIRect.Create<UIRect>(mapPinsView.transform, "MainRiderPin " + rider.Id);
            // With no size, UpdateRiderPin puts the pin's origin on the rider's point.
            pin.Size = Vector2.zero;

            // A 3 by 50 stalk rises from the origin; negative y places it above the point because
            // UpdateRiderPin's screen mapping grows y downward.
            var line = UIRect.Create<UIView>(pin.transform, null);
            line.Size = new Vector2(3, 50);
            line.Position = new Vector2(0, -line.Height);
            line.BackgroundColor = new UnityEngine.Color(0, 0, 0, 0.5f);

            var riderName = UIRect.Create<RiderNameView>(pin.transform, null);
            // The name tag sits on top of the stalk, shifted 16 to the left of it.
            riderName.Position = new Vector2(-16, -line.Height - riderName.Height);
            riderName.NameLabel.Font = Fonts.WorkSansBlack;
            riderName.BackgroundColor = Colors.Blue50;
            riderName.SetName(rider.NameShort);
            riderName.SetAvatarUrl(rider.AvatarUrl);
            riderName.SetAvatarBorderColor(rider.UserColor);
            riderName.TrimSize();
            riderName.SetCornerRadius(float.MaxValue);

            return pin;
        }

        //--------------------------------------------------------------------------------------------------------------
        private UIRect CreateRouteRiderPin(IRouteRider rider)
        {
            var pin = UIRect.Create<RiderPinView>(mapPinsView.transform, "RiderPin " + rider.Id);

            if (rider is GhostRider)
            {
                pin.SetIcon(RiderPinView.IconType.Ghost);
                pin.SetColor(rider.UserColor);
            }
            else if (rider is StravaRider stravaRider)
            {
                // Effort types other than Kom, Qom and Pr leave the icon unset, but every Strava
                // pin still takes the Strava colour.
                switch (stravaRider.EffortType)
                {
                    case EffortType.Kom:
                        pin.SetIcon(RiderPinView.IconType.StravaKom);
                        break;
                    case EffortType.Qom:
                        pin.SetIcon(RiderPinView.IconType.StravaQom);
                        break;
                    case EffortType.Pr:
                        pin.SetIcon(RiderPinView.IconType.StravaPr);
                        break;
                }

                pin.SetColor(Colors.Strava);
            }
            else
            {
                pin.SetIcon(RiderPinView.IconType.Default);
                pin.SetColor(rider.UserColor);
            }

            return pin;
        }

        //--------------------------------------------------------------------------------------------------------------
        public void SetData(RouteDetailData routeData)
        {
            // A null route clears the map and resets routeID, so the next non-null route is always
            // rebuilt.
            if (routeData == null)
            {
                DestroyMap();
                routeID = -1;
                return;
            }

            if (routeData.Id == routeID)
                return;

            routeID = routeData.Id;

            var t = new Trajectory();

            var points = new List<GeoPoint>();
            var distances = new List<double>();
            // Each geometry point adds a GeoPoint and its distance along the route, so the two
            // lists stay index-aligned for Load.
            foreach (var p in routeData.Geometry)
            {
                points.Add(new GeoPoint(p.Latitude, p.Longitude, p.Altitude));
                distances.Add(p.Distance);
            }

            t.Load(points, distances);

            splits = routeData.Splits?.ToArray();

            trajectory = t;
            CreateMap();
        }

        //--------------------------------------------------------------------------------------------------------------
        private void DestroyMap()
        {
            // Without a map nothing else is cleared, because positions, the mesh and the gates
            // only come into being after a map exists.
            if (map == null)
                return;

            Destroy(map.gameObject);
            map = null;

            positions.Clear();
            // The trajectory mesh and the gates are parented to this object rather than to the
            // map, so each must be destroyed on its own.
            if (trajectoryMesh != null)
            {
                Destroy(trajectoryMesh.gameObject);
                trajectoryMesh = null;
            }

            while (mapObjects.Count > 0)
            {
                Destroy(mapObjects[0]);
                mapObjects.RemoveAt(0);
            }

            // The camera draws nothing again until the next map finishes loading.
            UnityCamera.cullingMask = LayerUtils.NothingMask;
        }

        //--------------------------------------------------------------------------------------------------------------
        private void CreateMap()
        {
            // Clearing first matters because InitializeAfterTilesLoaded appends to positions and
            // mapObjects.
            DestroyMap();

            terrainFactor = EffectiveTerrainFactor;

            map = MapControl.Create();
            // The y scale is floored at 0.0001, so a zero terrain factor never gives a zero scale.
            map.transform.localScale = new Vector3(1, Math.Max(terrainFactor, 0.0001f), 1);
            map.transform.parent = transform;

            // Colliders are requested because InitializeAfterTilesLoaded builds the map bounds
            // from the tiles' MeshColliders.
            var options = new TrajectoryTileProviderOptions()
            {
                CachePath = Path.Combine(AppConfig.LargeDataDir, "MapCache"),
                CacheId = 0,
                trajectory = trajectory,
                mode = MapMode.BoundingBox,
                MapStyle = "mapbox://styles/mapbox/satellite-streets-v10",
                dilation = 0,
                Colliders = true
            };

            // Tiles arrive later: Update polls TilesLoaded and finishes the set-up in
            // InitializeAfterTilesLoaded.
            map.Initialize(options, -1);
        }

        //--------------------------------------------------------------------------------------------------------------
        private void InitializeAfterTilesLoaded()
        {
            // Terrain may not be available, in that case set terrainFactor to 0.
            if (map.ElevationError)
            {
                terrainFactor = 0;
            }
            else
            {
                terrainFactor = EffectiveTerrainFactor;
            }

            // Applied again because the terrain factor may differ from the one CreateMap used.
            map.transform.localScale = new Vector3(1, Math.Max(terrainFactor, 0.0001f), 1);

            // With no colliders the bounds remain a zero-size box at the origin, which puts the
            // zoom-out camera at zero height above the centre.
            mapBounds = new Bounds();
            var meshColliders = map.GetComponentsInChildren<MeshCollider>();
            if (meshColliders.Length > 0)
            {
                mapBounds = meshColliders[0].bounds;
                foreach (var collider in meshColliders)
                    mapBounds.Encapsulate(collider.bounds);

                // On a flat map the box is pressed to y = 0 to match the route positions, which
                // are also put at height 0.
                if (terrainFactor == 0)
                {
                    mapBounds.min = new Vector3(mapBounds.min.x, 0, mapBounds.min.z);
                    mapBounds.max = new Vector3(mapBounds.max.x, 0, mapBounds.max.z);
                }
            }

            // Calculate the Map space positions of each node
            for (int i = 0; i < trajectory.PointCount; ++i)
            {
                var geoPoint = trajectory.GetPointAt(i);
                var mapPos = map.GetWorldPosition(geoPoint.latLon);

                // Without terrain the height is forced to 0. Single.MinValue from GetMapYForPoint
                // means no height was found, and the y from GetWorldPosition is kept; otherwise
                // the point sits 0.2 above the surface.
                var height = terrainFactor != 0 ? map.GetMapYForPoint(mapPos) : 0;
                if (height != Single.MinValue)
                    mapPos.y = height + 0.2f;

                positions.Add(mapPos);
            }

            // Only from here on does the camera draw the map layer.
            UnityCamera.cullingMask = 1 << Layers.RoutePreviewMap;

            var trajectoryGO = new GameObject("TrajectoryMesh");
            trajectoryGO.transform.parent = map.transform.parent;
            trajectoryGO.layer = Layers.RoutePreviewMap;
            trajectoryMesh = trajectoryGO.AddComponent<MapTrajectoryMesh>();
            trajectoryMesh.transform.position = new Vector3(0, 0.5f, 0);
            // The mesh hangs on this object beside the map, so it keeps unit scale, except on a
            // flat map, where it copies the map's scale.
            trajectoryMesh.transform.localScale = (terrainFactor == 0) ? map.transform.localScale : Vector3.one;

            //--------------------------------------------------------------------------------------------------------------
            // Finish Gate
            //--------------------------------------------------------------------------------------------------------------
            GameObject spawnedPrefab = GameObject.Instantiate(finishGatePrefab);
            // The finish gate goes at the route's length, which is cast to int, and takes the
            // bearing at the second-to-last point.
            Vector3 mapPoint = GetMapPoint((int) trajectory.Length);
            float angle = (float) trajectory.GetBearingAt(trajectory.PointCount - 2);

            // Material
            spawnedPrefab.GetComponent<MeshRenderer>().material = matFinishGateUnLit;

            // Map
            spawnedPrefab.layer = Layers.RoutePreviewMap;
            spawnedPrefab.transform.SetParent(map.transform.parent);
            spawnedPrefab.transform.localRotation = Quaternion.Euler(-90f, angle, 0f);
            spawnedPrefab.transform.position = mapPoint;
            // Scale is 2 divided by the zoom coefficient; for example, a coefficient of 4 gives
            // 0.5. Camera heights divide by the same coefficient.
            spawnedPrefab.transform.localScale = Vector3.one * (2 / map.GetZoomCoeficient());

            // List
            mapObjects.Add(spawnedPrefab);

            //--------------------------------------------------------------------------------------------------------------
            // Cycle Splits
            //--------------------------------------------------------------------------------------------------------------
            if (splits != null)
            {
                foreach (var split in splits)
                {
                    spawnedPrefab = GameObject.Instantiate(splitGatePrefab);
                    // The split distance is cast to int, dropping the fraction, so 1234.7 becomes
                    // 1234, while the bearing uses the exact distance.
                    mapPoint = GetMapPoint((int) split.Distance);
                    angle = (float) trajectory.GetBearingSmooth(split.Distance);
                    
                    // Material
                    spawnedPrefab.GetComponent<MeshRenderer>().material = matSplitGateUnLit;

                    // Map
                    spawnedPrefab.layer = Layers.RoutePreviewMap;
                    spawnedPrefab.transform.SetParent(map.transform.parent);
                    spawnedPrefab.transform.localRotation = Quaternion.Euler(-90f, angle, 0f);
                    spawnedPrefab.transform.position = mapPoint;
                    spawnedPrefab.transform.localScale = Vector3.one * (2 / map.GetZoomCoeficient());

                    // List
                    mapObjects.Add(spawnedPrefab);
                }
            }

            // Listeners are told only after positions, the mesh and the gates all exist.
            MapLoadedAction?.Invoke();
        }

        //--------------------------------------------------------------------------------------------------------------
        private Vector3 GetMapPoint(float dist)
        {
            // Searches from the start of the trajectory; GetMapPointFast is the variant that
            // starts from a hint.
            int index = trajectory.GetIndex(dist);
            return GetMapPoint(dist, index + 1);
        }

        //--------------------------------------------------------------------------------------------------------------
        private Vector3 GetMapPointFast(float dist, int start, out int index)
        {
            // The search starts at the caller's hint, and the found index is handed back so that
            // the next call can start there.
            index = trajectory.GetIndex(dist, start);
            return GetMapPoint(dist, index + 1);
        }

        //--------------------------------------------------------------------------------------------------------------
        private Vector3 GetMapPoint(float dist, int index)
        {
            // The index is the first point past the distance, one after the point GetIndex gives.
            // Below the first point, or past the last (index equals PointCount), the position is
            // clamped to the endpoint.
            if (index == 0)
                return positions[index];

            if (index == trajectory.PointCount)
                return positions[index - 1];
            else
            {
                float distMin = (float) trajectory.GetDistanceAt(index - 1);
                float distMax = (float) trajectory.GetDistanceAt(index);

                // InverseLerp clamps to 0..1. Example: points at 100 and 150 with dist 120 give t
                // = 0.4, so the result lies 40% of the way from the earlier position to the later
                // one.
                float t = Mathf.InverseLerp(distMin, distMax, dist);

                return Vector3.Lerp(positions[index - 1], positions[index], t);
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private void Update()
        {
            if (map == null)
                return;
            // Runs once per map: InitializeAfterTilesLoaded creates trajectoryMesh, which ends
            // this condition, and DestroyMap clears it for the next map.
            if (trajectoryMesh == null && map.TilesLoaded)
                InitializeAfterTilesLoaded();
            // Until positions exist, neither the pins nor the camera can be placed.
            if (UnityCamera == null || positions == null || positions.Count == 0) return;

            // Pins follow the camera's enabled state, so disabling the camera hides them.
            if (mapPinsView != null)
                mapPinsView.Active = UnityCamera.enabled;

            if (trajectoryMesh != null)
            {
                // The scale set in InitializeAfterTilesLoaded is overwritten here every frame.
                // With terrainFactor 2: at TerrainSimulation 1 the y scale is 2 and the shift 0;
                // at 0.5 the scale is 1 and the map moves by half of the mesh bounds' min.y.
                float terrainTransition = Math.Max(0.001f, TerrainSimulation);
                map.transform.localScale = new Vector3(1, terrainFactor * terrainTransition, 1);
                map.transform.position = Vector3.up * trajectoryMesh.MapBounds.min.y * (1 - TerrainSimulation);

                if (UnityCamera.enabled)
                    UpdateRiderPins();
            }

            //--------------------------------------------------------------------------------------------------------------
            if (rotAnimation != null)
            {
                // While a transition runs, the pose comes only from the animations; all three last
                // one second, so they are cleared together when the rotation ends.
                UnityCamera.transform.position = (Vector3) posAnimation.GetValue();
                UnityCamera.transform.rotation = Quaternion.Euler((Vector3) rotAnimation.GetValue());
                UnityCamera.fieldOfView = (float) zoomAnimation.GetValue();
                if (rotAnimation.IsFinished)
                {
                    rotAnimation = posAnimation = null;
                    zoomAnimation = null;
                }
            }
            else
            {
                // Zoom-in needs a followed rider, so zoom-out is used whenever there is none.
                bool zoomOutMode = ZoomOutMode || FollowedRider == null;
                if (zoomOutMode != currentZoomOutMode)
                {
                    // On a mode change the target pose comes from running the new mode's update,
                    // and then the old pose is restored so this frame shows no jump. The
                    // one-second animation has its target fixed at this moment and does not track
                    // the rider while it runs.
                    Vector3 fromEuler = UnityCamera.transform.rotation.eulerAngles;
                    Vector3 fromPos = UnityCamera.transform.position;
                    float fromZoom = UnityCamera.fieldOfView;
                    if (zoomOutMode)
                        UpdateZoomOutCamera();
                    else
                        UpdateZoomInCamera();
                    rotAnimation = new Vector3Animation(fromEuler, UnityCamera.transform.rotation.eulerAngles, 1f);
                    posAnimation = new Vector3Animation(fromPos, UnityCamera.transform.position, 1f);
                    zoomAnimation = new FloatAnimation(fromZoom, UnityCamera.fieldOfView, 1f);

                    UnityCamera.transform.rotation = Quaternion.Euler(fromEuler);
                    UnityCamera.transform.position = fromPos;
                    UnityCamera.fieldOfView = fromZoom;

                    currentZoomOutMode = zoomOutMode;
                }
                else
                {
                    // Outside transitions, the camera is recomputed every frame.
                    if (zoomOutMode)
                        UpdateZoomOutCamera();
                    else
                        UpdateZoomInCamera();
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private void UpdateRiderPins()
        {
            if (mapPinsView == null)
                return;

            PositionRiderPins();
        }

        //--------------------------------------------------------------------------------------------------------------
        private void PositionRiderPins()
        {
            // Iterating in reverse, with SetAsLastSibling on each visible pin, puts the first
            // rider of SortedRiders on top. Pin positions are measured in the size of the
            // container's parent.
            var pinsViewSize = mapPinsView.ParentSize;
            foreach (var rider in updateResolver.SortedRiders.Reverse())
            {
                if (!riderPins.TryGetValue(rider.Id, out var pin))
                    continue;

                // The pin may be replaced here, so the returned one is used; it is null only if
                // CreateRiderPin refused it.
                pin = HandleFollowedRiderChange(pin, rider);
                if (pin != null)
                    UpdateRiderPin(rider, pin, pinsViewSize);
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private UIRect HandleFollowedRiderChange(UIRect pin, IRouteRider rider)
        {
            // A RiderPinView marks a plain pin and is swapped once its rider becomes the followed
            // one. Any other pin type is rebuilt whenever its rider is not followed, and
            // CreateRiderPin then picks the type again.
            var followedRiderId = FollowedRider?.Id ?? -1;
            if (pin is RiderPinView)
                if (rider.Id == followedRiderId)
                    return RecreateRiderPin(pin, rider);
                else
                    return pin;

            if (rider.Id != followedRiderId)
                return RecreateRiderPin(pin, rider);

            return pin;
        }

        //--------------------------------------------------------------------------------------------------------------
        private void UpdateRiderPin(IRouteRider rider, UIRect pin, Vector2 screenSize)
        {
            // Finished or hidden riders have their pin switched off.
            if (rider.IsAtFinish || rider.HiddenInRiderListViews)
            {
                pin.Active = false;
                return;
            }

            var mapPoint = Vector3.zero;
            float riderDistance = (float) rider.LapDistance;

            // Use faster getter to find geoPoint
            if (pin is RiderPinView riderPinView)
            {
                // RiderPinView keeps the last index it found, so the search starts where the rider
                // was on the previous frame.
                var startIndex = riderPinView.Index;
                mapPoint = GetMapPointFast(riderDistance, startIndex, out int index);
                riderPinView.Index = index;
            }
            else
            {
                mapPoint = GetMapPoint(riderDistance);
            }

            var viewportPos = UnityCamera.WorldToViewportPoint(mapPoint);

            // z > 0 means the point is in front of the camera; x and y must lie strictly inside
            // 0..1.
            bool IsInViewport(Vector3 vp) => vp.z > 0 && vp.x > 0 && vp.x < 1 && vp.y > 0 && vp.y < 1;

            var isVisible = IsInViewport(viewportPos);
            pin.Active = isVisible;

            if (isVisible)
            {
                var pinSize = pin.Size;
                // Viewport y grows upward while pin positions grow downward, so y is flipped; the
                // pin is centred on x with its bottom edge on the point. Example: a 1000 by 600
                // area, viewport (0.25, 0.75) and a 40 by 60 pin give (230, 90).
                viewportPos.x = viewportPos.x * screenSize.x - pinSize.x / 2;
                viewportPos.y = (1 - viewportPos.y) * screenSize.y - pinSize.y;

                pin.Position = viewportPos;
                pin.SetAsLastSibling();
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private UIRect RecreateRiderPin(UIRect pin, IRouteRider rider)
        {
            // The entry is removed before CreateRiderPin, which would otherwise find the Id and
            // return null.
            Destroy(pin.gameObject);
            riderPins.Remove(rider.Id);

            return CreateRiderPin(rider);
        }

        //--------------------------------------------------------------------------------------------------------------
        protected void UpdateZoomInCamera()
        {
            if (FollowedRider == null) return;

            try
            {
                // The camera pivots on a point 50 behind the rider along the route; near the
                // start, GetMapPoint clamps it to the first position.
                var pointBehindUser = GetMapPoint((float) FollowedRider.LapDistance - 50);
                var userPos = pointBehindUser;

                // Values blend by ZoomToVideoState. At 0 the height is CameraHeight over the zoom
                // coefficient, the heading offset is ZoomInRotatation and the tilt is
                // MapAngleZoomIn. At 1 the height is 15 over the coefficient, the offset is 0 and
                // the tilt is 1 degree.
                userPos.y += Mathf.Lerp(CameraHeight / map.GetZoomCoeficient(), 15 / map.GetZoomCoeficient(), ZoomToVideoState);
                var userBearing = (float) trajectory.GetBearingSmooth(FollowedRider.LapDistance);

                // The axis is horizontal and at right angles to the heading plus the offset.
                // Rotating about it swings the camera down from straight above the point by 90 -
                // angle degrees, which is 45 with the defaults.
                var NormalOrtho = Vector3.Cross(Quaternion.Euler(0, userBearing + Mathf.Lerp(ZoomInRotatation, 0, ZoomToVideoState), 0) * Vector3.forward, Vector3.up);

                UnityCamera.fieldOfView = ZoomInFOV;
                UnityCamera.transform.position = userPos;

                var angle = Mathf.Lerp(MapAngleZoomIn, 1, ZoomToVideoState);
                UnityCamera.transform.RotateAround(pointBehindUser, NormalOrtho, 90 - angle);
                UnityCamera.transform.position = UnityCamera.transform.position + Vector3.up * ZoomToVideoState;
                UnityCamera.transform.rotation = Quaternion.Euler(90 - angle, userBearing, 0);
                UnityCamera.transform.LookAt(pointBehindUser);
            }
            catch (Exception e)
            {
                // Any failure is only logged at debug level, and the camera keeps whatever pose
                // was set before it.
                log.Debug("UpdateZoomInCamera: " + e.Message);
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        protected void UpdateZoomOutCamera()
        {
            // Rotation advances on every call, including the call made when switching into
            // zoom-out; speed 2 at 60 frames per second adds about 0.033 degrees per frame.
            MapRotation += Time.deltaTime * MapRotationSpeed;

            // The centre is the followed rider if there is one, otherwise the middle of the map
            // bounds.
            var riderPos = mapBounds.center;
            if (FollowedRider != null)
                riderPos = GetMapPoint((float) FollowedRider.LapDistance);

            var camPos = riderPos;
            // The height above the centre is half the map's x extent, so 800 wide gives 400,
            // before the camera is swung down by 90 - MapAngleZoomOut degrees, which is 20 with
            // the default 70.
            camPos.y += mapBounds.size.x * 0.5f;

            var NormalOrtho = Vector3.Cross(Quaternion.Euler(0, MapRotation, 0) * Vector3.forward, Vector3.up);

            UnityCamera.fieldOfView = ZoomOutFOV;
            UnityCamera.transform.position = camPos;
            UnityCamera.transform.RotateAround(riderPos, NormalOrtho, 90 - MapAngleZoomOut);
            UnityCamera.transform.rotation = Quaternion.Euler(90 - MapAngleZoomOut, MapRotation, 0);
            UnityCamera.transform.LookAt(riderPos);
        }
    }
}
