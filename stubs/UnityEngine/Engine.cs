// Stand-in for the Unity engine (UnityEngine): the player loop that Unity runs and the host drives here.
// Life cycle for active and enabled behaviours (Awake, OnEnable/OnDisable, Start, FixedUpdate, Update,
// LateUpdate, OnDestroy), coroutines and their waits, and destruction at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal int yieldFrame;
        internal float resumeAt;
        internal bool stopped, done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Every operation reports done from the start, so a coroutine waiting on one resumes on
        /// the next frame; in Unity, loading can take several frames.
        /// </summary>
        public bool isDone { get; internal set; } = true;
    }

    /// <summary>What the host calls: it builds the scene between BeginScene and EndScene, then runs frames with Step.</summary>
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        /// <summary>Every object in the scene, in the order they were made.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool loading;
        static double time, fixedTime;

        /// <summary>Exceptions thrown by the game's scripts; Unity logs them and goes on, and so does this loop.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void BeginScene() => loading = true;

        /// <summary>Awake and OnEnable for every active object, in the order they were made, as a scene load does.</summary>
        public static void EndScene()
        {
            loading = false;
            foreach (var go in Objects.ToList())
                if (go.IsAlive && go.activeInHierarchy) Wake(go);
        }

        /// <summary>Forgets the scene, the time, the input and the device's permissions, for a new start in the same process.</summary>
        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Errors.Clear();
            time = fixedTime = 0;
            Time.time = 0;
            Time.frameCount = 0;
            Input.Clear();
            Android.Permission.granted.Clear();
            loading = false;
        }

        /// <summary>One frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            Time.frameCount++;
            time += dt;
            Time.time = (float)time;
            // Runs as many fixed steps as the frame's time covers, with no cap; Unity limits them
            // by Time.maximumDeltaTime after a long frame.
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-6)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                ForEachBehaviour(m => Call(m, "FixedUpdate"));
                Resume(c => c.waitFor is WaitForFixedUpdate);
            }
            Time.deltaTime = dt;
            ForEachBehaviour(m =>
            {
                if (m.started) return;
                m.started = true;
                if (Call(m, "Start") is IEnumerator routine) StartCoroutine(m, routine);
            });
            ForEachBehaviour(m => Call(m, "Update"));
            Resume(c => Time.frameCount > c.yieldFrame && (c.waitFor == null
                || c.waitFor is WaitForSeconds && Time.time >= c.resumeAt
                || c.waitFor is AsyncOperation op && op.isDone
                || c.waitFor is Coroutine child && (child.done || child.stopped)));
            ForEachBehaviour(m => Call(m, "LateUpdate"));
            Resume(c => c.waitFor is WaitForEndOfFrame);
            DestroyQueued();
            Input.EndFrame();
        }

        static void ForEachBehaviour(Action<MonoBehaviour> action)
        {
            // Behaviours run in the order their objects were made, then in their components'
            // order; Unity gives no fixed order across scripts unless an execution order is set.
            foreach (var go in Objects.ToArray())
            {
                if (!go.IsAlive || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour m && m.awoken && m.isActiveAndEnabled) action(m);
            }
        }

        internal static void Register(GameObject go)
        {
            if (go.registered) return;
            go.registered = true;
            objects.Add(go);
        }

        internal static void Added(Component c)
        {
            if (!loading && c is MonoBehaviour m && c.gameObject.activeInHierarchy) WakeOne(m);
        }

        internal static void Activate(GameObject go)
        {
            if (loading || !go.registered || !go.activeInHierarchy) return;
            Wake(go);
        }

        static void Wake(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour m) WakeOne(m);
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Wake(child.gameObject);
        }

        static void WakeOne(MonoBehaviour m)
        {
            if (!m.awoken)
            {
                m.awoken = true;
                Call(m, "Awake");
            }
            if (m.enabled && m.gameObject.activeInHierarchy) Call(m, "OnEnable");
        }

        internal static void Deactivate(GameObject go)
        {
            if (loading || !go.registered) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour m)
                {
                    StopCoroutines(m);
                    if (m.awoken && m.enabled) Call(m, "OnDisable");
                }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static object Call(MonoBehaviour m, string message)
        {
            var key = (m.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = m.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(m, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines)
                if (c.owner == owner) c.stopped = true;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogException(e);
                return;
            }
            c.waitFor = c.routine.Current;
            c.yieldFrame = Time.frameCount;
            if (c.waitFor is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
            if (c.waitFor is IEnumerator nested) c.waitFor = StartCoroutine(c.owner, nested);
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.stopped) continue;
                if (!c.owner.IsAlive || !c.owner.gameObject.activeInHierarchy)
                {
                    c.stopped = true;
                    continue;
                }
                if (ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done || c.stopped);
        }

        internal static void QueueDestroy(Object o)
        {
            if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        static void DestroyQueued()
        {
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var o in queue)
            {
                if (o.destroyed) continue;
                if (o is GameObject go)
                {
                    if (go.activeInHierarchy) Deactivate(go);
                    go.transform.SetParent(null, false);
                    DestroyTree(go);
                }
                else if (o is Component c)
                {
                    if (c is MonoBehaviour m && m.awoken)
                    {
                        if (m.isActiveAndEnabled) Call(m, "OnDisable");
                        Call(m, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else o.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components)
                if (c is MonoBehaviour m && m.awoken) Call(m, "OnDestroy");
            go.destroyed = true;
            objects.Remove(go);
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
        }
    }
}
