// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        private GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public bool CompareTag(string value) => owner.CompareTag(value);

        internal void Attach(GameObject go)
        {
            owner = go;
        }

        /// <summary>Clears the engine's per-instance state of a memberwise copy.</summary>
        internal virtual void ResetForCopy()
        {
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => owner.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => owner.GetComponentsInParent<T>(includeInactive);
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (this is MonoBehaviour mb && !isDestroyed)
                {
                    PlayerLoop.UpdateState(mb);
                }
            }
        }

        public bool isActiveAndEnabled => isEnabled && !isDestroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// A script component: the frame loop calls its Awake, OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy
    /// (found by name, any visibility), and runs its coroutines and Invoke timers.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>The frame loop's bookkeeping for this behaviour.</summary>
        internal BehaviourState State = new BehaviourState();

        internal override void ResetForCopy()
        {
            State = new BehaviourState();
        }

        /// <summary>Starts a coroutine: it runs now up to its first yield, then on from frame to frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            if (isDestroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine);
        }

        /// <summary>Calls the method named <paramref name="methodName"/> after <paramref name="time"/> seconds (also when disabled or inactive, until cancelled or destroyed).</summary>
        public void Invoke(string methodName, float time)
        {
            PlayerLoop.AddInvoke(this, methodName, time, -1f);
        }

        /// <summary>Calls the method named <paramref name="methodName"/> after <paramref name="time"/> seconds, then every <paramref name="repeatRate"/> seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            PlayerLoop.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            PlayerLoop.CancelInvoke(this, methodName);
        }
    }

    /// <summary>Where a behaviour is in its life: awoken, enabled (OnEnable called), started.</summary>
    internal sealed class BehaviourState
    {
        public bool Registered;
        public bool Awoken;
        public bool Enabled;
        public bool Started;
    }
}
