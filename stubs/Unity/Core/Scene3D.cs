// Stand-in for the Unity engine: cameras, lights, animators, audio and colliders, as holders of what callers set (nothing is drawn, played or simulated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A camera: its settings are kept; Render draws nothing.</summary>
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public Camera()
        {
            lock (cameras)
            {
                cameras.Add(this);
            }
        }

        /// <summary>The first enabled camera tagged "MainCamera" in an active object, or null.</summary>
        public static Camera main
        {
            get
            {
                lock (cameras)
                {
                    cameras.RemoveAll(c => c.isDestroyed);
                    return cameras.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
                }
            }
        }

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public RenderTexture targetTexture { get; set; }

        public int targetDisplay { get; set; }

        private Matrix4x4? customProjection;

        /// <summary>The projection: one that was set, else the perspective of fieldOfView, aspect and the clip planes.</summary>
        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => customProjection = value;
        }

        /// <summary>Goes back to the projection worked out from the camera's settings.</summary>
        public void ResetProjectionMatrix()
        {
            customProjection = null;
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        private float? customAspect;

        /// <summary>Width over height: one that was set, else that of the target or the screen.</summary>
        public float aspect
        {
            get => customAspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight);
            set => customAspect = value;
        }
        /// <summary>Width over height: one that was set, else that of the target or screen.</summary>

        /// <summary>Would draw the camera's view into its target; nothing is drawn.</summary>
        public void Render()
        {
        }

        /// <summary>A world point in viewport coordinates (0..1 across the view, z the distance along the view).</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (orthographic || local.z == 0f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            var halfHeight = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            var halfWidth = halfHeight * aspect;
            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }
    }

    /// <summary>What a camera clears to before drawing.</summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>A light: its settings are kept.</summary>
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public LightShadows shadows { get; set; }

        public float shadowStrength { get; set; } = 1f;

        public int cullingMask { get; set; } = -1;

        public int renderingLayerMask { get; set; } = 1;
    }

    /// <summary>Kinds of light.</summary>
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    /// <summary>Shadow kinds of a light.</summary>
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    /// <summary>An animation state machine: keeps its parameters (floats, bools, ints, triggers) for callers to read back.</summary>
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, int> ints = new Dictionary<int, int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        public bool keepAnimatorStateOnDisable { get; set; }

        /// <summary>The parameters set so far, with their types.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var id in floats.Keys)
                {
                    list.Add(new AnimatorControllerParameter(id, AnimatorControllerParameterType.Float));
                }
                foreach (var id in ints.Keys)
                {
                    list.Add(new AnimatorControllerParameter(id, AnimatorControllerParameterType.Int));
                }
                foreach (var id in bools.Keys)
                {
                    list.Add(new AnimatorControllerParameter(id, AnimatorControllerParameterType.Bool));
                }
                return list.ToArray();
            }
        }

        /// <summary>A number for a parameter or state name, the same for the same name.</summary>
        public static int StringToHash(string name) => Shader.PropertyToID("Animator/" + name);

        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;

        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;

        public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => ints.TryGetValue(id, out var v) ? v : 0;

        /// <summary>A trigger is a bool that the state machine would clear when a transition uses it.</summary>
        public void SetTrigger(string name) => bools[StringToHash(name)] = true;
        public void SetTrigger(int id) => bools[id] = true;

        /// <summary>The state being played: the last one given to Play or CrossFade.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => currentState;

        /// <summary>The controller has no states here.</summary>
        public bool HasState(int layerIndex, int stateID) => false;

        public void Play(string stateName) => currentState = new AnimatorStateInfo(StringToHash(stateName));
        public void Play(int stateNameHash) => currentState = new AnimatorStateInfo(stateNameHash);

        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) => Play(stateHashName);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateHashName);

        /// <summary>Clears the parameters and the current state.</summary>
        public void Rebind()
        {
            floats.Clear();
            bools.Clear();
            ints.Clear();
            currentState = default;
        }

        private AnimatorStateInfo currentState;
    }

    /// <summary>A parameter of an animator.</summary>
    public sealed class AnimatorControllerParameter
    {
        internal AnimatorControllerParameter(int nameHash, AnimatorControllerParameterType type)
        {
            this.nameHash = nameHash;
            this.type = type;
        }

        public int nameHash { get; }

        public AnimatorControllerParameterType type { get; }
    }

    /// <summary>Types of animator parameters.</summary>
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    /// <summary>Information about an animator state.</summary>
    public struct AnimatorStateInfo
    {
        private readonly int hash;

        internal AnimatorStateInfo(int hash)
        {
            this.hash = hash;
        }

        public int fullPathHash => hash;

        public float normalizedTime => 0f;

        public float length => 0f;
    }

    /// <summary>An animator's state machine asset.</summary>
    public class RuntimeAnimatorController : Object
    {
        /// <summary>The clips the controller's states play, in the controller's order.</summary>
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    /// <summary>An animation clip asset, with the events it calls on its object while it plays.</summary>
    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();

        public float length { get; set; }

        public AnimationEvent[] events => clipEvents.ToArray();

        public void AddEvent(AnimationEvent evt)
        {
            clipEvents.Add(evt);
        }
    }

    /// <summary>A call a clip makes, by method name, at a time of the clip.</summary>
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }

        public float time { get; set; }
    }

    /// <summary>The legacy animation component: holds its clip (nothing is played).</summary>
    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
    }

    /// <summary>A sound asset.</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>Plays clips; there is no audio output, so play only sets isPlaying until Stop.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        public void Stop() => isPlaying = false;
    }

    /// <summary>Base of colliders (no physics is simulated).</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The world-space box around the collider (rotation left out).</summary>
        public Bounds bounds => new Bounds(transform.TransformPoint(LocalCenter), Vector3.Scale(LocalSize, transform.lossyScale));

        internal abstract Vector3 LocalCenter { get; }

        internal abstract Vector3 LocalSize { get; }
    }

    /// <summary>A box collider.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter => center;

        internal override Vector3 LocalSize => size;
    }

    /// <summary>A mesh collider.</summary>
    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Vector3 LocalCenter => sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;

        internal override Vector3 LocalSize => sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero;
    }

    /// <summary>Ray queries; there is no physics scene, so nothing is ever hit.</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }
    }

    /// <summary>What a ray hit.</summary>
    public struct RaycastHit
    {
        public Transform transform => null;
    }

    /// <summary>Per-renderer material property overrides.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (var pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>Space of a rotation.</summary>
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
