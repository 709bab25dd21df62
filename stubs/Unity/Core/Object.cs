// Stand-in for the Unity engine: UnityEngine.Object, the base of everything the engine owns.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of engine objects. A destroyed object compares equal to null (through == and !=) and
    /// converts to false, as in Unity; the C# reference itself stays valid.
    /// </summary>
    public class Object
    {
        private static int nextInstanceId = 1;

        private int instanceId;
        private string objectName;

        /// <summary>True once the object has been destroyed.</summary>
        internal bool isDestroyed;

        /// <summary>True once a Destroy call has queued it for the end of the frame.</summary>
        internal bool destroyQueued;

        public Object()
        {
            instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
        }

        public virtual string name
        {
            get => objectName ?? string.Empty;
            set => objectName = value;
        }

        public int GetInstanceID() => instanceId;

        /// <summary>True when <paramref name="o"/> is null or destroyed.</summary>
        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            var aNull = IsNull(a);
            var bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && isDestroyed;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroys the object at the end of the current frame (or after <paramref name="t"/> seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
            {
                return;
            }
            PlayerLoop.QueueDestroy(obj, t);
        }

        /// <summary>Destroys the object now.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            PlayerLoop.DestroyNow(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // This stub ignores worldPositionStays and makes the copy exactly as
            // Instantiate(original, parent) does, unlike Unity, where true keeps the copy's world
            // position, rotation and scale under the new parent.
            return (T)Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = (T)Clone(original, null);
            PlaceClone(copy, position, rotation);
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = (T)Clone(original, parent);
            PlaceClone(copy, position, rotation);
            return copy;
        }

        private static void PlaceClone(Object copy, Vector3 position, Quaternion rotation)
        {
            var t = copy is GameObject go ? go.transform : copy is Component c ? c.transform : null;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
        }

        private static Object Clone(Object original, Transform parent)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject go)
            {
                return GameObject.CloneHierarchy(go, parent);
            }
            if (original is Component component)
            {
                GameObject.CloneHierarchy(component.gameObject, parent, component, out var copyComponent);
                return copyComponent;
            }
            var copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>A memberwise copy of this object with its own identity (for clones made by the engine).</summary>
        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
            copy.isDestroyed = false;
            copy.destroyQueued = false;
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in GameObject.AllSceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    return go;
                }
                foreach (var c in go.ComponentList)
                {
                    if (type.IsInstanceOfType(c) && !c.isDestroyed)
                    {
                        return c;
                    }
                }
            }
            return null;
        }
    }
}
