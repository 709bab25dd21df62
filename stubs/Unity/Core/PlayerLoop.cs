// Stand-in for the Unity engine: the frame loop that calls behaviours' messages, coroutines, Invoke timers and destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine's frame loop. One frame (Run) does: the host's key presses, Time advance, Start of new behaviours,
    /// FixedUpdate steps, Update, Invoke timers, coroutines, posted async continuations, LateUpdate, end-of-frame coroutines,
    /// then the destroys queued by Object.Destroy.
    /// </summary>
    internal static class PlayerLoop
    {
        private const BindingFlags MessageFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> delayedDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        private static float fixedTimeAccumulator;

        /// <summary>Runs one frame.</summary>
        internal static void Run()
        {
            Input.BeginFrame();
            Time.BeginFrame();
            RunStarts();
            fixedTimeAccumulator += Time.deltaTime;
            var steps = 0;
            while (fixedTimeAccumulator >= Time.fixedDeltaTime && steps < 5)
            {
                fixedTimeAccumulator -= Time.fixedDeltaTime;
                steps++;
                Broadcast("FixedUpdate");
            }
            if (steps == 5)
            {
                fixedTimeAccumulator = 0f;
            }
            Broadcast("Update");
            RunInvokes();
            RunCoroutines(false);
            UnitySynchronizationContext.Main?.RunPending();
            Broadcast("LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                UpdateState(mb);
            }
        }

        /// <summary>Brings every behaviour at and below <paramref name="root"/> in line with its active and enabled flags.</summary>
        internal static void RefreshHierarchy(Transform root)
        {
            var list = new List<MonoBehaviour>();
            CollectBehaviours(root, list);
            foreach (var mb in list)
            {
                if (!mb.isDestroyed)
                {
                    UpdateState(mb);
                }
            }
        }

        private static void CollectBehaviours(Transform t, List<MonoBehaviour> list)
        {
            foreach (var c in t.gameObject.ComponentList.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    list.Add(mb);
                }
            }
            foreach (var child in t.ChildList.ToArray())
            {
                CollectBehaviours(child, list);
            }
        }

        /// <summary>Awake the first time the object is active; OnEnable or OnDisable when its active-and-enabled state changes.</summary>
        internal static void UpdateState(MonoBehaviour mb)
        {
            var state = mb.State;
            var go = mb.gameObject;
            if (mb.isDestroyed || go == null)
            {
                return;
            }
            if (go.activeInHierarchy && !state.Awoken)
            {
                state.Awoken = true;
                if (!state.Registered)
                {
                    state.Registered = true;
                    behaviours.Add(mb);
                }
                Call(mb, "Awake");
            }
            if (!state.Awoken || mb.isDestroyed)
            {
                return;
            }
            var shouldBeEnabled = mb.enabled && go.activeInHierarchy;
            if (shouldBeEnabled && !state.Enabled)
            {
                state.Enabled = true;
                Call(mb, "OnEnable");
            }
            else if (!shouldBeEnabled && state.Enabled)
            {
                state.Enabled = false;
                Call(mb, "OnDisable");
            }
            if (!go.activeInHierarchy)
            {
                StopCoroutines(mb);
            }
        }

        private static void RunStarts()
        {
            for (var pass = 0; pass < 10; pass++)
            {
                var any = false;
                foreach (var mb in behaviours.ToArray())
                {
                    var state = mb.State;
                    if (!state.Started && state.Enabled && !mb.isDestroyed && !DestroyQueued(mb))
                    {
                        state.Started = true;
                        any = true;
                        var result = Call(mb, "Start");
                        if (result is IEnumerator routine && !mb.isDestroyed && mb.gameObject.activeInHierarchy)
                        {
                            StartCoroutine(mb, routine);
                        }
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Whether Object.Destroy has queued the behaviour or an object above it: one destroyed
        /// before its first Update is never started.
        /// </summary>
        private static bool DestroyQueued(MonoBehaviour mb)
        {
            for (var t = mb.transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (t.gameObject.destroyQueued)
                {
                    return true;
                }
            }
            return mb.destroyQueued;
        }

        private static void Broadcast(string message)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.State.Enabled && mb.State.Started && !mb.isDestroyed && FindMethod(mb.GetType(), message) != null)
                {
                    Call(mb, message);
                }
            }
        }

        /// <summary>
        /// Calls the parameterless method <paramref name="message"/> of the awake behaviours of an object, active or not, as
        /// Unity sends OnRectTransformDimensionsChange also to an inactive object.
        /// </summary>
        internal static void SendMessage(GameObject go, string message)
        {
            if (go == null)
            {
                return;
            }
            foreach (var c in go.ComponentList.ToArray())
            {
                if (c is MonoBehaviour mb && mb.State.Awoken && !mb.isDestroyed)
                {
                    Call(mb, message);
                }
            }
        }

        /// <summary>Calls all awake behaviours' OnApplicationQuit.</summary>
        internal static void BroadcastQuit()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.State.Awoken && !mb.isDestroyed)
                {
                    Call(mb, "OnApplicationQuit");
                }
            }
        }

        private static object Call(MonoBehaviour mb, string message)
        {
            var method = FindMethod(mb.GetType(), message);
            return method == null ? null : Invoke(mb, method, null);
        }

        private static object Invoke(MonoBehaviour mb, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
                return null;
            }
        }

        /// <summary>The most derived method named <paramref name="name"/> (any visibility) taking no arguments, or null.</summary>
        private static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> methods;
            lock (methodCache)
            {
                if (!methodCache.TryGetValue(type, out methods))
                {
                    methods = new Dictionary<string, MethodInfo>();
                    methodCache[type] = methods;
                }
                if (methods.TryGetValue(name, out var cached))
                {
                    return cached;
                }
            }
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethod(name, MessageFlags, null, Type.EmptyTypes, null);
            }
            lock (methodCache)
            {
                methods[name] = found;
            }
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.Owner, owner))
                {
                    Finish(c);
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c.Done = true;
            coroutines.Remove(c);
        }

        /// <summary>Runs the coroutine until its next yield that has to wait.</summary>
        private static void Step(Coroutine c)
        {
            while (!c.Done)
            {
                if (c.Owner.isDestroyed)
                {
                    Finish(c);
                    return;
                }
                var top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.Owner);
                    Finish(c);
                    return;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Wait = yielded;
                c.YieldFrame = Time.frameCount;
                if (yielded is WaitForSeconds seconds)
                {
                    c.ResumeTime = Time.time + seconds.Seconds;
                }
                return;
            }
        }

        private static bool IsReady(Coroutine c, bool endOfFrame)
        {
            switch (c.Wait)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= c.ResumeTime;
                case Coroutine other:
                    return !endOfFrame && other.Done;
                case AsyncOperation operation:
                    return !endOfFrame && operation.isDone;
                default:
                    return !endOfFrame && Time.frameCount > c.YieldFrame;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (!c.Done && IsReady(c, endOfFrame))
                {
                    Step(c);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            invokes.Add(new InvokeTimer(owner, methodName, Time.time + time, repeatRate));
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.Owner, owner) && (methodName == null || i.MethodName == methodName));
        }

        private static void RunInvokes()
        {
            foreach (var timer in invokes.ToArray())
            {
                if (timer.Owner.isDestroyed)
                {
                    invokes.Remove(timer);
                    continue;
                }
                if (Time.time < timer.NextTime || !invokes.Contains(timer))
                {
                    continue;
                }
                if (timer.RepeatRate < 0f)
                {
                    invokes.Remove(timer);
                }
                else
                {
                    timer.NextTime = timer.RepeatRate > 0f ? timer.NextTime + timer.RepeatRate : Time.time + 1e-4f;
                }
                var method = FindMethod(timer.Owner.GetType(), timer.MethodName);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + timer.Owner.GetType().Name + "." + timer.MethodName + " couldn't be called.");
                    continue;
                }
                Invoke(timer.Owner, method, null);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                delayedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
                return;
            }
            if (!obj.destroyQueued)
            {
                obj.destroyQueued = true;
                destroyQueue.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            foreach (var pair in delayedDestroys.ToArray())
            {
                if (Time.time >= pair.Value)
                {
                    delayedDestroys.Remove(pair);
                    QueueDestroy(pair.Key, 0f);
                }
            }
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        /// <summary>Destroys now: OnDisable and OnDestroy of the behaviours concerned, then the objects count as null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                {
                    var list = new List<MonoBehaviour>();
                    CollectBehaviours(go.transform, list);
                    foreach (var mb in list)
                    {
                        if (mb.State.Enabled && !mb.isDestroyed)
                        {
                            mb.State.Enabled = false;
                            Call(mb, "OnDisable");
                        }
                    }
                    foreach (var mb in list)
                    {
                        if (mb.State.Awoken && !mb.isDestroyed)
                        {
                            Call(mb, "OnDestroy");
                        }
                    }
                    go.transform.DetachFromParent();
                    MarkDestroyed(go.transform);
                    break;
                }
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                {
                    if (component is MonoBehaviour mb)
                    {
                        if (mb.State.Enabled)
                        {
                            mb.State.Enabled = false;
                            Call(mb, "OnDisable");
                        }
                        if (mb.State.Awoken)
                        {
                            Call(mb, "OnDestroy");
                        }
                        Forget(mb);
                    }
                    component.isDestroyed = true;
                    component.gameObject?.ComponentList.Remove(component);
                    break;
                }
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        private static void MarkDestroyed(Transform t)
        {
            var go = t.gameObject;
            foreach (var child in t.ChildList.ToArray())
            {
                MarkDestroyed(child);
            }
            foreach (var c in go.ComponentList)
            {
                c.isDestroyed = true;
                if (c is MonoBehaviour mb)
                {
                    Forget(mb);
                }
            }
            go.isDestroyed = true;
            GameObject.Forget(go);
        }

        private static void Forget(MonoBehaviour mb)
        {
            behaviours.Remove(mb);
            StopCoroutines(mb);
            CancelInvoke(mb, null);
        }

        /// <summary>A pending Invoke or InvokeRepeating.</summary>
        private sealed class InvokeTimer
        {
            public readonly MonoBehaviour Owner;
            public readonly string MethodName;
            public readonly float RepeatRate;
            public float NextTime;

            public InvokeTimer(MonoBehaviour owner, string methodName, float nextTime, float repeatRate)
            {
                Owner = owner;
                MethodName = methodName;
                NextTime = nextTime;
                RepeatRate = repeatRate;
            }
        }
    }
}
