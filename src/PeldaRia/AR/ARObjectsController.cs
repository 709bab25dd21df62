/*
 * Places AR objects, trajectory meshes and optional panoramas over route video in Unity, all keyed
 * to the current video frame. Awake builds the AR camera and a hidden panorama camera. SetArRoute
 * must then supply the route and video sync, because Update does nothing while Route is null. Each
 * Update derives a route frame from the player and recomputes cameraPositionOffset, which keeps
 * the AR camera at a fixed origin while the world moves around it. It then refreshes trajectory
 * segments, creates or destroys static objects inside the visibility window (chunk-segment models
 * are downloaded first), and updates each live ARObject. Subclasses supply chunk-segment downloads
 * and may override camera, trajectory material and activity rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using PeldaRia.UI.Controller;
using PeldaRia.Maths;
using PeldaRia.Utils;
using PeldaRia.Video;
using Sydenor.Backend.Activity;
using PeldaRia.AR.Objects;
using System.Threading.Tasks;

namespace PeldaRia.AR
{
    public abstract class ARObjectsController : MonoBehaviourWithLog
    {
        /// <summary>
        /// Holds one trajectory mesh with its position at creation, so UpdateTrajectory can place
        /// it each frame at that base position minus the current camera offset.
        /// </summary>
        protected class Segment
        {
            public GameObject GameObject;
            public Vector3 Position;
        
            public Segment(GameObject gameObject, Vector3 position)
            {
                GameObject = gameObject;
                Position = position;
            }
        }

        /// <summary>
        /// Tracks one route object whose ARObject exists only while its frame is inside the
        /// visibility window; the flags record why creation is still pending.
        /// </summary>
        protected class StaticObject
        {
            public bool IsVisible;
            public bool IsModelLoading;
            public bool HasDeferredCreation;
            public ARObject ArObject;
            public Task<string> DownloadingTask;
            public bool IsDownloading;

            /// <summary>
            /// IsChunkSegment is fixed here from the data; a chunk segment built without a file
            /// path gets one later from a download.
            /// </summary>
            public StaticObject(ARObjectData data, string filePath, float frame)
            {
                Data = data;
                FilePath = filePath;
                Frame = frame;
                IsChunkSegment = ARObjectDataExtension.IsChunkSegment(data);
            }

            public ARObjectData Data { get; private set; }

            /// <summary>
            /// Set when a chunk-segment download completes; it stays null if that task faulted or
            /// was cancelled.
            /// </summary>
            public string FilePath { get; set; }

            public float Frame { get; private set; }

            public bool IsChunkSegment { get; private set; }

            /// <summary>
            /// Only a visible object counts as loading, so off-screen objects never hold back
            /// IsStaticObjectsPrepared or re-enter the creation branch of UpdateStaticObjects.
            /// </summary>
            public bool IsLoading => IsVisible && (IsModelLoading || HasDeferredCreation || IsDownloading);
        }

        /// <summary>
        /// SetArRoute resets this to 500 for 360° routes and to 200 otherwise.
        /// </summary>
        public float MaximumVisibilityDistance = 200f;
        /// <summary>
        /// The AR camera always sits here. cameraPositionOffset maps the route camera position onto
        /// this point: route position (1000, 0, 500) gives offset (1000, 100, 500), and subtracting
        /// it gives (0, -100, 0).
        /// </summary>
        private readonly Vector3 CameraOriginOffset = Vector3.up * -100f;

        protected List<ARObject> arObjects = new List<ARObject>();
        protected List<StaticObject> staticObjects = new List<StaticObject>();
        /// <summary>
        /// Refilled on each UpdateStaticObjects pass with the file paths of chunk segments whose
        /// objects were destroyed; being a set, a path shared by several segments is queued once
        /// per pass.
        /// </summary>
        protected HashSet<string> staticObjectsToUnload = new HashSet<string>();
        /// <summary>
        /// Live trajectory meshes keyed by segment index; UpdateTrajectory keeps the keys equal to
        /// the visible segment range.
        /// </summary>
        protected Dictionary<int, Segment> trajectorySegments = new Dictionary<int, Segment>();

        /// <summary>
        /// The default of 1 keeps IsMultilap false until SetMultiLap supplies more than one lap.
        /// </summary>
        protected int lapCount = 1;
        protected double lapLength;

        protected ARObjectsController()
        {
        }
        
        /// <summary>
        /// Every newly configured AR object is moved here before its first update.
        /// </summary>
        protected static readonly Vector3 DefaultObjectPosition = new Vector3(0f, 1000f, 0f);

        protected Material matShadow;
        protected Material matModelMask;

        /// <summary>
        /// Resolved from the IoC container in Awake.
        /// </summary>
        protected IVideoPlayer videoPlayer;
        /// <summary>
        /// Supplied by SetArRoute and handed to every AR object created afterwards.
        /// </summary>
        protected IVideoSync videoSync;

        /// <summary>
        /// Route camera position minus CameraOriginOffset, recomputed each Update; subtracting it
        /// from a route-space position gives the scene position.
        /// </summary>
        protected Vector3 cameraPositionOffset;

        // panoramas
        private GameObject panoramaObject;
        private Material panoramaMaterial;
        /// <summary>
        /// The skybox in use before the first ShowPanorama; HidePanorama puts it back.
        /// </summary>
        private Material skyboxMaterialBackup;

        protected GameObject trajectoryObject;

        private float ambientIntensity;
        
        private GameObject camGo;

        /// <summary>
        /// False until no visible non-chunk static object is loading. While false,
        /// UpdateStaticObjects builds at most two objects per call. It is assigned only while
        /// false, so once true it stays true.
        /// </summary>
        private bool isStaticObjectsPrepared;

        /// <summary>
        /// Created on the first chunk download and shared by all later ones; OnDestroy cancels and
        /// disposes it.
        /// </summary>
        private CancellationTokenSource chunksDownloadCts;

        /// <summary>
        /// Its IsPanorama flag follows ShowPanorama and HidePanorama.
        /// </summary>
        protected ISessionSnapshotManager sessionSnapshotManager;

        public virtual bool IsPrepared => isStaticObjectsPrepared;

        /// <summary>
        /// True only when the route has rear camera rotations matching the front ones one for one.
        /// </summary>
        public bool AR360Version { get; private set; }

        public Camera UnityCamera { get; protected set; }

        /// <summary>
        /// Frame shift added before the current frame is converted to CameraDistance; it is also
        /// copied to every ARLaneObject in UpdateObjects.
        /// </summary>
        public float FrameIndexDistanceCorrection { get; set; }

        public GameObject BikerFemalePrefab => ARModelLoader.GetBikerFemaleTrainingPrefab();

        public GameObject BikerMalePrefab => ARModelLoader.GetBikerMaleTrainingPrefab();

        public GameObject BikerBasicShadow => ARModelLoader.GetBikerBasicShadowPrefab();

        public GameObject RunnerFemalePrefab => ARModelLoader.GetRunnerFemaleTrainingPrefab();

        public GameObject RunnerMalePrefab => ARModelLoader.GetRunnerMaleTrainingPrefab();

        public ARRoute Route { get; private set; }

        /// <summary>
        /// Route distance at the current frame, refreshed on each Update.
        /// </summary>
        protected float CameraDistance { get; private set; }

        public float TargetCameraDistance { get; private set; }

        public ARPanorama SelectedPanorama { get; private set; }

        public Camera PanoramaCamera { get; private set; }

        /// <summary>
        /// ShowPanorama sets this; nothing in this class clears it.
        /// </summary>
        public bool PassedPanorama { get; set; }

        /// <summary>
        /// Enables the wrap-around test in IsStaticObjectVisible and is passed to each ARObject's
        /// UpdateVisibility.
        /// </summary>
        public bool IsMultilap => lapCount > 1;

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        /// <summary>
        /// Subclasses fetch a chunk-segment model and return its local file path. A null task means
        /// no download has started, so the call is retried on the next pass. A faulted task leaves
        /// FilePath null.
        /// </summary>
        protected abstract Task<string> GetChunkSegmentFileAsync(string url, CancellationToken ct = default);

        public virtual void ShowPanorama(ARPanorama panorama)
        {
            // Without a texture there is nothing to show, so the current view is left unchanged.
            if (panorama == null || panorama.Texture == null)
            {
                return;
            }

            // The normal skybox is backed up only when panorama mode is entered. Switching from
            // one panorama to another keeps that first backup, so HidePanorama restores the
            // original skybox.
            if (SelectedPanorama == null)
            {
                skyboxMaterialBackup = RenderSettings.skybox;
                RenderSettings.skybox = panoramaMaterial;
            }

            // _MainTex is the texture slot of the Skybox/Panorama shader material created in
            // SetupPanorama.
            RenderSettings.skybox.SetTexture("_MainTex", panorama.Texture);
            SelectedPanorama = panorama;
            panoramaObject.SetActive(true);

            PanoramaCamera.fieldOfView = 60;

            // The rig goes to the scene camera position at the panorama frame plus the panorama's
            // own offset, rotated into the route's orientation at that frame. It uses the
            // cameraPositionOffset from the last Update.
            panoramaObject.transform.position = GetCameraPosition(panorama.Frame) + Route.GetCameraRotation(panorama.Frame) * panorama.Matrix.ExtractPosition(); 
            panoramaObject.transform.rotation = Route.GetCameraRotation(panorama.Frame) * panorama.Matrix.ExtractRotation();
            PassedPanorama = true;

            if (videoPlayer != null)
            {
                // The video image is hidden while the panorama stands in for it; HidePanorama turns
                // it back on.
                videoPlayer.VideoRenderer.enabled = false;
            }
            
            sessionSnapshotManager.IsPanorama = true;
        }

        /// <summary>
        /// Does nothing unless a panorama is shown, so the skybox backup is restored only once per
        /// panorama session.
        /// </summary>
        public virtual void HidePanorama()
        {
            if (SelectedPanorama == null)
            {
                return;
            }

            panoramaObject.SetActive(false);
            RenderSettings.skybox = skyboxMaterialBackup;
            SelectedPanorama = null;
            sessionSnapshotManager.IsPanorama = false;

            if (videoPlayer != null)
            {
                videoPlayer.VideoRenderer.enabled = true;
            }
        }

        /// <summary>
        /// Caches the depth materials, resolves the player and snapshot manager from the IoC
        /// container, then builds both cameras.
        /// </summary>
        protected virtual void Awake()
        {
            ambientIntensity = RenderSettings.ambientIntensity;
            matShadow = Resources.Load<Material>("Materials/RouteShadowsDepth");
            matModelMask = Resources.Load<Material>("Materials/ModelDepth");

            videoPlayer = Caliburn.Micro.IoC.Get<IVideoPlayer>();
            sessionSnapshotManager = Caliburn.Micro.IoC.Get<ISessionSnapshotManager>();

            SetupCamera();
            SetupPanorama();
        }

        /// <summary>
        /// Stops any chunk downloads still running; the source exists only if a chunk segment was
        /// ever requested.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (chunksDownloadCts != null)
            {
                chunksDownloadCts.Cancel();
                chunksDownloadCts.Dispose();
            }
        }

        /// <summary>
        /// The AR camera draws only layer 9, the layer that every AR object and trajectory mesh is
        /// given. Clearing only depth lets it draw over whatever cameras of lower depth rendered
        /// first.
        /// </summary>
        protected virtual void SetupCamera()
        {
            camGo = new GameObject("ARCamera");
            camGo.transform.parent = this.transform;
            UnityCamera = camGo.AddComponent<Camera>();
            UnityCamera.cullingMask = 1 << 9;
            UnityCamera.clearFlags = CameraClearFlags.Depth;
            UnityCamera.depth = 1;
        }

        /// <summary>
        /// SelectedPanorama must be set; the matrix is the one ARPanorama built from its data.
        /// </summary>
        public virtual Quaternion GetPanoramaRotation()
        {
            return SelectedPanorama.Matrix.ExtractRotation();
        }

        public virtual Vector3 GetPanoramaPosition()
        {
            return SelectedPanorama.Matrix.ExtractPosition();
        }

        /// <summary>
        /// The panorama camera at depth 99 renders after the AR camera at depth 1 and stays
        /// inactive until ShowPanorama. The null guards let the method run again without creating a
        /// second camera or material.
        /// </summary>
        private void SetupPanorama()
        {
            if (panoramaObject == null)
            {
                panoramaObject = new GameObject("Panorama", typeof(ClearWithSkybox));
                PanoramaCamera = panoramaObject.AddComponent<Camera>();
                PanoramaCamera.clearFlags = CameraClearFlags.Depth;
                PanoramaCamera.depth = 99;
                PanoramaCamera.cullingMask = 1 << 9;
                panoramaObject.transform.SetParent(gameObject.transform);
            }

            panoramaObject.SetActive(false);

            if (panoramaMaterial == null)
            {
                panoramaMaterial = new Material(Shader.Find("Skybox/Panorama"));
            }
        }

        /// <summary>
        /// Builds the scene object for one data record according to its type, then configures and
        /// registers it. It returns null for a Custom object whose model isn't loaded.
        /// </summary>
        protected ARObject CreateARObject(ARObjectData data, string filePath)
        {
            var objType = (ARObjectType)data.ObjectTypeId;
            var distance = data.Distance;
            var positionOffset = data.PositionOffset.ToUnityVector();
            var rotationOffset = data.RotationOffset.ToUnityVector();
            var scale = data.Scale.ToUnityVector();
            var manualVisibility = data.ManualVisibility;
            var customUrl = data.CustomUrl;
            var timeData = data.TimeData;

            GameObject gameObject = null;
            var useCustomAR = false;
            
            switch (objType)
            {
                case ARObjectType.Sign:
                {
                    gameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Models/RouteSign/RouteSign"));
                    break;
                }
                // A split gate with a file path uses the loaded custom model. If that model isn't
                // available, the built-in gate is used with fixed placement in place of the data's
                // offsets.
                case ARObjectType.SplitGate:
                {
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        var customModel = ARCustomModelLoader.GetModel(filePath);
                        if (customModel == null)
                        {
                            // fallback to default split gate
                            gameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Models/Gate/SplitGate"));
                            // Puts the fallback gate's origin CameraHeight below the camera path:
                            // a CameraHeight of 1.5 gives (0, -1.5, 0).
                            positionOffset = Vector3.up * Route.CameraHeight * -1f;
                            rotationOffset = new Vector3(-90f, 0f, 0f);
                            scale = Vector3.one;
                        }
                        else
                        {
                            gameObject = UnityEngine.Object.Instantiate(customModel);
                            useCustomAR = true;
                            // A scale of exactly one is treated as unset and replaced by the
                            // model's own local scale; any other value is kept.
                            if (scale == Vector3.one)
                            {
                                scale = customModel.transform.localScale;
                            }
                        }
                    }
                    else
                    {
                        gameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Models/Gate/SplitGate"));
                    }

                    break;
                }
                // Uses the same selection and fallback as the split gate, with the finish gate
                // model.
                case ARObjectType.FinishGate:
                {
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        var customModel = ARCustomModelLoader.GetModel(filePath);
                        if (customModel == null)
                        {
                            // fallback to default finish gate
                            gameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Models/Gate/FinishGate"));
                            positionOffset = Vector3.up * Route.CameraHeight * -1f;
                            rotationOffset = new Vector3(-90f, 0f, 0f);
                            scale = Vector3.one;
                        }
                        else
                        {
                            gameObject = UnityEngine.Object.Instantiate(customModel);
                            useCustomAR = true;
                            if (scale == Vector3.one)
                            {
                                scale = customModel.transform.localScale;
                            }
                        }
                    }
                    else
                    {
                        gameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Models/Gate/FinishGate"));
                    }

                    break;
                }
                case ARObjectType.Bariccade:
                {
                    gameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Models/Barricade/Barricade"));
                    break;
                }
                // Primitives use matShadow and receive shadows without casting them; UpdateObjects
                // hides them while a panorama is shown.
                case ARObjectType.Sphere:
                {
                    gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    gameObject.GetComponent<MeshRenderer>().material = matShadow;
                    gameObject.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
                    gameObject.GetComponent<MeshRenderer>().receiveShadows = true;
                    break;
                }
                case ARObjectType.Box:
                {
                    gameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    gameObject.GetComponent<MeshRenderer>().material = matShadow;
                    gameObject.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
                    gameObject.GetComponent<MeshRenderer>().receiveShadows = true;
                    break;
                }
                // Unlike the gates, a custom object has no built-in fallback, so without a loaded
                // model nothing is created or registered.
                case ARObjectType.Custom:
                {
                    var customModel = ARCustomModelLoader.GetModel(filePath);
                    if (customModel == null)
                    {
                        return null;
                    }
                    gameObject = UnityEngine.Object.Instantiate(customModel);
                    useCustomAR = true;

                    if (scale == Vector3.one)
                    {
                        scale = gameObject.transform.localScale;
                    }

                    break;
                }
            }

            ConfigureArGameObject(gameObject);
            
            // The custom URL is kept only when a custom model was actually instantiated.
            return AddArObject(gameObject, objType, distance, positionOffset, rotationOffset, scale, manualVisibility, useCustomAR ? customUrl : null, timeData);
        }
        
        /// <summary>
        /// Creates a Custom object from a Resources prefab path in place of a data record, with no
        /// custom URL and no keyframes; it returns null if the prefab is missing.
        /// </summary>
        protected ARObject CreateARObject(string path, float distance, Vector3 positionOffset, Vector3 rotationOffset, Vector3 scale, float manualVisibility)
        {
            var model = Resources.Load<GameObject>(path);
            if (model == null)
            {
                return null;
            }
            var gameObject = UnityEngine.Object.Instantiate(model);
            ConfigureArGameObject(gameObject);
           
            return AddArObject(gameObject, ARObjectType.Custom, distance, positionOffset, rotationOffset, scale, manualVisibility, null, null);
        }
        
        /// <summary>
        /// Moves the whole hierarchy, inactive children included, to layer 9 so the AR and panorama
        /// cameras draw it, parents it under this controller and parks it at DefaultObjectPosition.
        /// </summary>
        private void ConfigureArGameObject(GameObject arGameObject)
        {
            arGameObject.layer = 9;
            foreach(Transform t in arGameObject.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = 9;
            }
            arGameObject.transform.parent = this.transform;
            arGameObject.transform.position = DefaultObjectPosition;
        }

        /// <summary>
        /// Every object, whatever its prefab, gets a SimpleRendererObject that carries its
        /// placement data and the route and video references. It is then appended to arObjects,
        /// which UpdateObjects walks every frame.
        /// </summary>
        private ARObject AddArObject(GameObject arGameObject, ARObjectType objType, float distance, Vector3 positionOffset, Vector3 rotationOffset, Vector3 scale, float manualVisibility, string customUrl, ARObjectTimeTransformData[] timeData)
        {
            var arObject = arGameObject.AddComponent<SimpleRendererObject>();
            arObject.ObjectType = objType;
            arObject.Distance = distance;
            arObject.PositionOffset = positionOffset;
            arObject.RotationOffset = rotationOffset;
            arObject.Scale = scale;
            arObject.ManualVisibility = manualVisibility;
            arObject.CustomUrl = customUrl;
            arObject.Route = Route;
            arObject.VideoSync = videoSync;
            arObject.VideoPlayer = videoPlayer;
            SetObjectTimeTransform(arObject, timeData);

            // Must follow the Distance and VideoSync assignments above, because the lighting frame
            // is looked up from the object's distance through its VideoSync.
            SetObjectAmbientLighting(arObject);
            
            if (Application.platform == RuntimePlatform.Android && arObject.name.Contains("chunk_segment"))
            {
                var meshRenderer = arObject.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    meshRenderer.receiveShadows = false;
                }
            }
            
            arObjects.Add(arObject);

            return arObject;
        }

        /// <summary>
        /// Converts keyframes to Unity vectors sorted by frame. Null data leaves TimeTransforms
        /// null, and UpdateObjects animates only objects that have two or more keyframes.
        /// </summary>
        private void SetObjectTimeTransform(SimpleRendererObject arObject, ARObjectTimeTransformData[] timeData)
        {
            arObject.TimeTransforms = timeData?.Select(x => new ARObjectTimeTransform()
            {
                Distance = x.Distance, 
                Frame = x.Frame, 
                PositionOffset = x.PositionOffset.ToUnityVector(), 
                RotationOffset = x.RotationOffset.ToUnityVector(), 
                Scale = x.Scale.ToUnityVector()
            }).OrderBy(x => x.Frame).ToArray();
        }

        /// <summary>
        /// Applies only when the route has spherical harmonics. The object's distance picks the
        /// harmonics entry: a distance that maps to frame 1234.7 is truncated to entry 1234. Only
        /// renderers on the root object are updated.
        /// </summary>
        private void SetObjectAmbientLighting(ARObject arObj)
        {
            if (Route != null && Route.SphericalHarmonics != null)
            {
                var frame = (int)arObj.VideoSync.GetVideoFrameAtDistance(arObj.Distance);

                var renderers = arObj.GetComponents<Renderer>();
                foreach (var r in renderers)
                {
                    // The block is read first so that other per-renderer properties survive when
                    // the SH coefficients are written in.
                    MaterialPropertyBlock props = new MaterialPropertyBlock();
                    r.GetPropertyBlock(props);
                    SHUtils.SetSHCoefficientsToPropertyBlock(Route.SphericalHarmonics[frame], props, RenderSettings.ambientIntensity);
                    r.SetPropertyBlock(props);
                }
            }
        }

        /// <summary>
        /// Sets visibility limits for 360° or regular routes; the ARObject limit is static, so it
        /// applies to every AR object. For a non-null route it then creates the parent of the
        /// trajectory meshes. A null route makes Update return at once.
        /// </summary>
        public virtual void SetArRoute(ARRoute route, IVideoSync videoSync)
        {
            Route = route;
            this.videoSync = videoSync;

            // A rear rotation array as long as the front one marks a 360° route.
            if (Route != null && Route.CameraRotationsRear != null && Route.CameraRotationsRear.Length == Route.CameraRotations.Length)
            {
                AR360Version = true;
                ARObject.MaxDistanceVisibilityModels = 200;
                MaximumVisibilityDistance = 500;
            }
            else
            {
                AR360Version = false;
                ARObject.MaxDistanceVisibilityModels = 80;
                MaximumVisibilityDistance = 200;
            }

            if (route == null)
            {
                return;
            }

            trajectoryObject = new GameObject("TrajectoryMesh");
            trajectoryObject.transform.parent = this.transform;
            trajectoryObject.layer = 9;
        }

        /// <summary>
        /// Moves the panorama camera to the panorama's pose. It also gives the skybox shader a
        /// matrix that combines the route rotation at the panorama frame, the panorama's own
        /// rotation and a fixed -90° yaw.
        /// </summary>
        private void RenderPanorama()
        {
            PanoramaCamera.transform.position = GetCameraPosition((SelectedPanorama.Frame - Route.VideoFrameOffset)) + Route.GetCameraRotation(SelectedPanorama.Frame) * GetPanoramaPosition();
            var rotation = GetPanoramaRotation();
            var m = Matrix4x4.Rotate(Route.GetCameraRotation(SelectedPanorama.Frame) * rotation) * Matrix4x4.Rotate(Quaternion.Euler(0, -90, 0));
            RenderSettings.skybox.SetMatrix("_Matrix", m);
        }

        /// <summary>
        /// Runs after UpdateStaticObjects, so objects created this frame are updated in the same
        /// frame. Each object gets the current camera offset, keyframe animation when it has two or
        /// more keyframes, and a visibility update; IsArObjectActive then decides its active state.
        /// </summary>
        protected virtual void UpdateObjects(float videoFrame, float visibilityRear, float visibilityFront)
        {
            foreach (var arObj in arObjects)
            {
                arObj.CameraPositionOffset = cameraPositionOffset;

                if (arObj is ARLaneObject laneObject)
                {
                    laneObject.FrameIndexDistanceCorrection = FrameIndexDistanceCorrection;
                }
                
                // during panorama rendering we don't need boxes and spheres
                if (SelectedPanorama != null && (arObj.ObjectType == ARObjectType.Box || arObj.ObjectType == ARObjectType.Sphere))
                {
                    arObj.gameObject.SetActive(false);
                    // Skipping the visibility update keeps these objects inactive until the
                    // panorama is hidden, when the next pass reactivates them.
                    continue;
                }

                if (arObj.TimeTransforms != null && arObj.TimeTransforms.Length > 1)
                {
                    arObj.UpdateByTimeDefinitions(videoFrame);
                }

                arObj.UpdateVisibility(videoFrame, visibilityRear, visibilityFront, IsMultilap);
                var isActive = IsArObjectActive(arObj);
                arObj.gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// Subclasses can override this; by default any visibility above zero keeps the object
        /// active.
        /// </summary>
        protected virtual bool IsArObjectActive(ARObject arObject)
        {
            return arObject.VisibilityLevel > 0f;
        }

        /// <summary>
        /// Builds one segment mesh through ARMeshFactory and parents it under trajectoryObject, so
        /// SetArRoute must have created trajectoryObject first.
        /// </summary>
        protected virtual GameObject CreateTrajectory(int segment, float lOffset, float rOffset, float margin = float.NaN)
        {
            var go = ARMeshFactory.CreateTrajectory(Route, segment, lOffset, rOffset, margin);
            go.transform.parent = trajectoryObject.transform;
            go.layer = 9;
            
            go.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
            go.GetComponent<MeshRenderer>().material = GetTrajectoryMaterial();

            return go;
        }
        
        /// <summary>
        /// Defaults to the same shadow material the primitives use.
        /// </summary>
        protected virtual Material GetTrajectoryMaterial()
        {
            return matShadow;
        }

        /// <summary>
        /// The frame and cameraPositionOffset are set first, because the trajectory, static objects
        /// and AR objects all place themselves relative to them.
        /// </summary>
        protected virtual void Update()
        {
            if (Route == null)
            {
                return;
            }
            
            // Converts the player frame to a route frame: player frame 500 with a VideoFrameOffset
            // of 20 gives route frame 480.
            float frame = videoPlayer.CurrentFrame - Route.VideoFrameOffset;

            // In panorama mode the frame is held at the panorama's frame and only the panorama
            // camera moves; the AR camera keeps its last pose.
            if (SelectedPanorama != null)
            {
                frame = SelectedPanorama.Frame;
                cameraPositionOffset = Route.GetCameraPosition(frame) - CameraOriginOffset;
                RenderPanorama();
            }
            else
            {
                cameraPositionOffset = Route.GetCameraPosition(frame) - CameraOriginOffset;
                // The AR camera stays at the fixed origin and the world moves instead, through
                // cameraPositionOffset.
                UnityCamera.transform.position = CameraOriginOffset;
                UnityCamera.transform.rotation = videoPlayer.IsRear ? Route.GetCameraRotationRear(frame) : Route.GetCameraRotation(frame);

                Route.SetCameraProjection(frame, UnityCamera, false);
            }

            // CameraDistance uses the corrected frame, while visibility and placement use the
            // uncorrected one.
            CameraDistance = videoSync.GetDistanceForVideoFrame(frame + FrameIndexDistanceCorrection);
            var visibility = Route.GetVisibility(frame);

            // Sets the visible frames ahead of the camera and behind it. With a panorama, 360°
            // routes use 1000 in each direction and other routes use the panorama's own counts. In
            // video mode the route visibility applies in the viewing direction and a fixed 200
            // frames the other way.
            var visibilityFront = SelectedPanorama != null
                ? (AR360Version ? 1000 : SelectedPanorama.VisibilityFramesFront)
                : videoPlayer.IsRear ? 200 : visibility;
            
            var visibilityRear = SelectedPanorama != null
                ? (AR360Version ? 1000 : SelectedPanorama.VisibilityFramesRear)
                : videoPlayer.IsRear ? visibility : 200;

            // A zero in the viewing direction becomes 600 frames: front playback with route
            // visibility 0 gives front 600 and rear 200.
            if (visibilityFront == 0 && !videoPlayer.IsRear)
            {
                visibilityFront = 600;
            }
            if (visibilityRear == 0 && videoPlayer.IsRear)
            {
                visibilityRear = 600;
            }

            // Trajectory segments follow only the forward visibility.
            UpdateTrajectory(frame, visibilityFront);

            UpdateStaticObjects(frame, visibilityRear, visibilityFront);

            UpdateObjects(frame, visibilityRear, visibilityFront);
        }

        /// <summary>
        /// An object is created or destroyed only when its visibility changes or while it is still
        /// loading, so a steady object costs just a visibility test. Before preparation is
        /// complete, at most two objects are built per call. The rest are marked
        /// HasDeferredCreation, stay in IsLoading and are retried: five newly visible objects are
        /// built 2, 2 and then 1 over three calls.
        /// </summary>
        private void UpdateStaticObjects(float videoFrame, float visibilityRear, float visibilityFront)
        {
            staticObjectsToUnload.Clear();
            var limit = isStaticObjectsPrepared ? int.MaxValue : 2;
            var constructedCount = 0;
            
            foreach (var so in staticObjects)
            {
                var oldVisiblity = so.IsVisible;
                so.IsVisible = IsStaticObjectVisible(so, videoFrame, visibilityRear, visibilityFront);
                
                // creation of the object may be deferred across a few frames
                if (so.IsVisible != oldVisiblity || so.IsLoading)
                {
                    if (so.IsVisible)
                    {
                        // create new ar object
                        if (so.ArObject == null)
                        {
                            // This flag is set before the download and model-load checks, so a
                            // deferred object can still start its download or load during this
                            // call.
                            so.HasDeferredCreation = constructedCount >= limit;
                            
                            // Objects with a model file, and chunk segments still waiting for one,
                            // go through download and model loading; the rest are built directly.
                            if (so.FilePath != null || so.IsChunkSegment)
                            {
                                UpdateChunkSegmentDownload(so);
                                if (!so.IsDownloading)
                                {
                                    var prefab = ARCustomModelLoader.GetOrLoadModel(so.FilePath, out var failed);
                                    // While the loader has neither a prefab nor a failure,
                                    // IsModelLoading keeps the object in IsLoading, so it is
                                    // retried on the next call.
                                    so.IsModelLoading = prefab == null && !failed;
                                    if (prefab != null && !so.HasDeferredCreation)
                                    {
                                        so.ArObject = CreateARObject(so.Data, so.FilePath);
                                        constructedCount++;
                                    }
                                    if (failed)
                                    {
                                        log.Warn("Failed load custom model " + so.Data.CustomUrl);
                                    }
                                }
                            }
                            else if (!so.HasDeferredCreation)
                            {
                                so.ArObject = CreateARObject(so.Data, null);
                                constructedCount++;
                            }
                        }
                    }
                    else
                    {
                        // destroy ar object
                        if (so.ArObject != null)
                        {
                            // Removed from arObjects before Destroy so UpdateObjects stops
                            // updating it.
                            arObjects.Remove(so.ArObject);
                            UnityEngine.Object.Destroy(so.ArObject.gameObject);
                            so.ArObject = null;
                            if (so.IsChunkSegment)
                            {
                                // The segment's model is queued for unloading. FilePath is kept,
                                // so if the segment becomes visible again it skips the download
                                // and loads the model from that file.
                                staticObjectsToUnload.Add(so.FilePath);
                            }
                        }
                    }
                }
            }
            
            // unload models of chunk segments after their objects are destroyed
            if (staticObjectsToUnload.Count > 0)
            {
                // A copy is passed because the set is cleared at the start of the next call; the
                // unload task is not awaited.
                ARCustomModelLoader.UnloadAsync(staticObjectsToUnload.ToList());
            }
            
            if (!isStaticObjectsPrepared)
            {
                isStaticObjectsPrepared = IsStaticObjectsPrepared();
            }
        }

        /// <summary>
        /// Starts one download per chunk segment and, on a later call, takes its result as
        /// FilePath. It never blocks, because Result is read only once the task has completed.
        /// Objects that are not chunk segments, and segments that already have a path, return at
        /// once.
        /// </summary>
        private void UpdateChunkSegmentDownload(StaticObject so)
        {
            if (!so.IsChunkSegment || so.FilePath != null)
            {
                return;
            }

            if (so.DownloadingTask == null)
            {
                if (chunksDownloadCts == null)
                {
                    chunksDownloadCts = new CancellationTokenSource();
                }
                so.DownloadingTask = GetChunkSegmentFileAsync(so.Data.CustomUrl, chunksDownloadCts.Token);
                // A null task leaves IsDownloading false and DownloadingTask null, so the object
                // falls through to loading without a path and the download is requested again on
                // the next call.
                if (so.DownloadingTask != null)
                {
                    so.IsDownloading = true;
                }
            }

            if (so.DownloadingTask != null && so.DownloadingTask.IsCompleted)
            {
                try
                {
                    so.FilePath = so.DownloadingTask.Result;
                }
                catch
                {
                    so.FilePath = null;
                }

                so.IsDownloading = false;
            }
        }

        /// <summary>
        /// True when no visible non-chunk static object is loading; an empty list counts as
        /// prepared.
        /// </summary>
        private bool IsStaticObjectsPrepared()
        {
            // chunk segments are not waited for
            return !staticObjects.Any(o => o.IsLoading && !o.IsChunkSegment);
        }

        /// <summary>
        /// The window runs from videoFrame - rear to videoFrame + front, with both ends included. A
        /// positive ManualVisibility replaces both bounds and is capped at 1000 for chunk segments.
        /// At frame 1000 with rear 200 and front 600, objects at frames 800 to 1600 are visible.
        /// </summary>
        private bool IsStaticObjectVisible(StaticObject so, float videoFrame, float visibilityRear, float visibilityFront)
        {
            var manualVisibility = so.IsChunkSegment ? Mathf.Min(so.Data.ManualVisibility, 1000f) : so.Data.ManualVisibility;
            if (manualVisibility > 0)
            {
                visibilityRear = manualVisibility;
                visibilityFront = manualVisibility;
            }

            var visibleStart = videoFrame - visibilityRear;
            var visibleEnd = videoFrame + visibilityFront;

            var defaultNotVisible = so.Frame < visibleStart || so.Frame > visibleEnd;
            // On multilap routes an object outside the window is tested again one lap later by
            // adding LastVideoFrame. With LastVideoFrame 5000, an object at frame 100 is visible
            // from camera frame 5000 with front 200, because the window is 4800 to 5200 and the
            // shifted frame is 5100.
            if (IsMultilap && defaultNotVisible)
            {
                var shiftedFrame = so.Frame + videoSync.LastVideoFrame;
                return shiftedFrame >= visibleStart && shiftedFrame <= visibleEnd;
            }

            return !defaultNotVisible;
        }

        /// <summary>
        /// Converts the route-space camera position at a frame to scene space, using the offset
        /// from the last Update.
        /// </summary>
        protected Vector3 GetCameraPosition(float frame)
        {
            return Route.GetCameraPosition(frame) - cameraPositionOffset; 
        }

        /// <summary>
        /// Keeps exactly the segment meshes in the route's visible range: meshes outside it are
        /// destroyed, missing ones are built, and then every mesh is moved to its base position
        /// minus cameraPositionOffset.
        /// </summary>
        private void UpdateTrajectory(float frame, float defaultVisibility)
        {
            Route.GetVisibleSlamSegments((int) frame, out var minSegment, out var maxSegment, defaultVisibility);

            // Keys are collected first because the dictionary can't be changed while its keys are
            // being enumerated.
            var segmentsToRemove = new List<int>();
            foreach (var segment in trajectorySegments.Keys)
            {
                if (segment < minSegment || segment > maxSegment)
                {
                    segmentsToRemove.Add(segment);
                }
            }

            foreach (var segment in segmentsToRemove)
            {
                UnityEngine.Object.Destroy(trajectorySegments[segment].GameObject);
                trajectorySegments.Remove(segment);
            }

            for (var segment = minSegment; segment <= maxSegment; ++segment)
            {
                if (trajectorySegments.ContainsKey(segment))
                {
                    continue;
                }
                var gameObject = CreateTrajectory(segment, 0, 0, float.NaN);
                // The mesh's position right after creation is stored as its base position for
                // every later frame.
                var trajectorySegment = new Segment(gameObject, gameObject.transform.position);
                trajectorySegments.Add(segment, trajectorySegment);
            }
            
            foreach (var segment in trajectorySegments.Keys)
            {
                var trajectorySegment = trajectorySegments[segment];
                trajectorySegment.GameObject.transform.position = trajectorySegment.Position - cameraPositionOffset;
            }
        }
    }
}
