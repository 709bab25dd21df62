// Stand-in for the Unity engine: GameObject, the holder of components in the scene tree.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A node of the scene tree: a name, an active flag, a Transform and other components.</summary>
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> sceneObjects = new List<GameObject>();

        /// <summary>The components, the Transform first.</summary>
        internal readonly List<Component> ComponentList = new List<Component>();

        private bool active = true;

        /// <summary>True for a loaded asset (a prefab): never active in the scene, only a source for Instantiate.</summary>
        internal bool isAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        private GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            var t = new Transform();
            t.Attach(this);
            ComponentList.Add(t);
            lock (sceneObjects)
            {
                sceneObjects.Add(this);
            }
        }

        /// <summary>A GameObject that stands for an asset (a prefab), outside the scene.</summary>
        internal static GameObject CreateAsset(string name) => new GameObject(name, true);

        public Transform transform => (Transform)ComponentList[0];

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and reports an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is stored here, unlike Unity, which throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !active)
                {
                    return false;
                }
                var parent = transform.parent;
                return ReferenceEquals(parent, null) ? !isAsset : parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string value) => tag == value;

        /// <summary>The scene the object is in (the one scene of the player).</summary>
        public UnityEngine.SceneManagement.Scene scene => default;

        /// <summary>Activates or deactivates the object; behaviours below it get Awake/OnEnable or OnDisable.</summary>
        public void SetActive(bool value)
        {
            if (active == value || isDestroyed)
            {
                return;
            }
            active = value;
            PlayerLoop.RefreshHierarchy(transform);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component of <paramref name="componentType"/> (and the components it requires); an active object runs its Awake and OnEnable now.</summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transform))
                {
                    return transform;
                }
                var replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement.Attach(this);
                replacement.TakeOver(transform);
                ComponentList[0] = replacement;
                return replacement;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            component.Attach(this);
            ComponentList.Add(component);
            PlayerLoop.OnComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in ComponentList)
            {
                if (c is T t && !c.isDestroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in ComponentList)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (var c in ComponentList)
            {
                if (c is T t && !c.isDestroyed)
                {
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = new List<T>();
            CollectInChildren(transform, includeInactive, all, true);
            return all.Count > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var all = new List<T>();
            CollectInChildren(transform, includeInactive, all, false);
            return all.ToArray();
        }

        private static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> result, bool firstOnly)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (var c in t.gameObject.ComponentList)
            {
                if (c is T found && !c.isDestroyed)
                {
                    result.Add(found);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (var child in t.ChildList.ToArray())
            {
                CollectInChildren(child, includeInactive, result, firstOnly);
                if (firstOnly && result.Count > 0)
                {
                    return;
                }
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var result = new List<T>();
            for (var t = transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }

        /// <summary>The first active object with this name (a '/' path is looked up from a root object).</summary>
        public static GameObject Find(string name)
        {
            var path = name.Split('/');
            foreach (var go in AllSceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (path.Length == 1)
                {
                    if (go.name == name)
                    {
                        return go;
                    }
                }
                else if (ReferenceEquals(go.transform.parent, null) && go.name == path[0])
                {
                    var found = go.transform.Find(name.Substring(path[0].Length + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }

        /// <summary>A new object with a mesh filter, renderer and (for a cube, plane or quad) collider for the primitive; no mesh data is made.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshFilter>().mesh = mesh;
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            // Sphere, capsule and cylinder get no collider here. Unity gives a sphere a
            // SphereCollider and a capsule or cylinder a CapsuleCollider.
            if (type == PrimitiveType.Cube)
            {
                go.AddComponent<BoxCollider>();
            }
            else if (type == PrimitiveType.Plane || type == PrimitiveType.Quad)
            {
                go.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
            return go;
        }

        /// <summary>The live objects of the scene, in creation order.</summary>
        internal static GameObject[] AllSceneObjects()
        {
            lock (sceneObjects)
            {
                return sceneObjects.ToArray();
            }
        }

        internal static void Forget(GameObject go)
        {
            lock (sceneObjects)
            {
                sceneObjects.Remove(go);
            }
        }

        internal static GameObject CloneHierarchy(GameObject source, Transform parent)
        {
            return CloneHierarchy(source, parent, null, out _);
        }

        /// <summary>
        /// Copies <paramref name="source"/> with its children and components; references between objects of the copied
        /// tree are pointed at the copies. The copy is placed under <paramref name="parent"/> and wakes if active.
        /// </summary>
        internal static GameObject CloneHierarchy(GameObject source, Transform parent, Component wanted, out Component wantedCopy)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Value is Component c && !(c is Transform))
                {
                    RemapFields(c, map);
                }
            }
            if (!ReferenceEquals(parent, null))
            {
                copy.transform.SetParent(parent, false);
            }
            wantedCopy = wanted != null && map.TryGetValue(wanted, out var w) ? (Component)w : null;
            PlayerLoop.RefreshHierarchy(copy.transform);
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.active = source.active;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            if (source.transform.GetType() != typeof(Transform))
            {
                copy.AddComponent(source.transform.GetType());
            }
            copy.transform.CopyValues(source.transform);
            map[source.transform] = copy.transform;
            for (var i = 1; i < source.ComponentList.Count; i++)
            {
                var original = source.ComponentList[i];
                if (original.isDestroyed)
                {
                    continue;
                }
                var c = (Component)original.ShallowCopy();
                c.Attach(copy);
                c.ResetForCopy();
                copy.ComponentList.Add(c);
                map[original] = c;
            }
            foreach (var child in source.transform.ChildList.ToArray())
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.AttachToParent(copy.transform);
            }
            return copy;
        }

        private static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (var type = c.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
            {
                // Only fields whose own type is an Object are remapped. References held in arrays,
                // lists or nested serializable classes keep pointing into the source tree, unlike
                // Unity's Instantiate, which remaps those as well.
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && field.GetValue(c) is Object value && map.TryGetValue(value, out var mapped) && field.FieldType.IsInstanceOfType(mapped))
                    {
                        field.SetValue(c, mapped);
                    }
                }
            }
        }
    }

    /// <summary>The built-in shapes of CreatePrimitive.</summary>
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }
}
