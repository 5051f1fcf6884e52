// Stand-in for the Unity player loop: object registry, lifecycle messages (Awake/OnEnable/Start/
// FixedUpdate/physics/Update/coroutines/LateUpdate), deferred Destroy and scene loading.
// The host drives it: Build() for scene contents, Step() for one frame, Reset() for a clean session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        // Everything created while this is set is an asset (prefab): no messages, no physics, never unloaded.
        public static bool creatingAssets;

        // The host's builder for a scene name; returns false when it has none.
        public static Func<string, bool> sceneBuilder = name => true;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Stack<List<MonoBehaviour>> builds = new Stack<List<MonoBehaviour>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        static float fixedAccumulator;

        public static int frameCount { get; private set; }
        public static string activeScene { get; private set; } = "";

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) go.isDestroyed = true;
            foreach (MonoBehaviour b in behaviours) b.isDestroyed = true;
            objects.Clear();
            behaviours.Clear();
            routines.Clear();
            destroyQueue.Clear();
            builds.Clear();
            pendingScene = null;
            activeScene = "";
            fixedAccumulator = 0;
            frameCount = 0;
            creatingAssets = false;
            Time.ResetClock();
            Input.Reset();
            Physics.Reset();
            PlayerPrefs.Reset();
            Application.Reset();
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.isDestroyed && !go.isAsset) yield return go;
        }

        internal static void Register(GameObject go) => objects.Add(go);

        // Components added inside a build get Awake/OnEnable when the build ends, in creation order.
        public static void Build(Action build)
        {
            BeginBuild();
            try { build(); }
            finally { EndBuild(); }
        }

        internal static void BeginBuild() => builds.Push(new List<MonoBehaviour>());

        internal static void EndBuild()
        {
            foreach (MonoBehaviour b in builds.Pop()) AwakeAndEnable(b);
        }

        internal static void OnAdded(MonoBehaviour b)
        {
            if (b.gameObject.isAsset) return;
            behaviours.Add(b);
            if (builds.Count > 0) builds.Peek().Add(b);
            else AwakeAndEnable(b);
        }

        static void AwakeAndEnable(MonoBehaviour b)
        {
            if (b.isDestroyed || b.awoken || !b.gameObject.activeInHierarchy) return;
            b.awoken = true;
            Send(b, "Awake");
            if (!b.isDestroyed && b.enabledFlag && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        // Called after a GameObject's activeSelf or parent changed; was = activeInHierarchy before.
        internal static void ActivationChanged(GameObject go, bool was)
        {
            if (go.isAsset || go.isDestroyed) return;
            bool now = go.activeInHierarchy;
            if (was == now) return;
            var list = new List<MonoBehaviour>();
            Collect(go, list);
            foreach (MonoBehaviour b in list)
            {
                if (b.isDestroyed) continue;
                if (now)
                {
                    if (!b.awoken) AwakeAndEnable(b);
                    else if (b.enabledFlag) Send(b, "OnEnable");
                }
                else
                {
                    if (b.awoken && b.enabledFlag) Send(b, "OnDisable");
                    StopCoroutines(b);
                }
            }
        }

        static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            foreach (Component c in go.components)
                if (c is MonoBehaviour b) list.Add(b);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) Collect(child.gameObject, list);
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name) { m = candidate; break; }
            methods[(type, name)] = m;
            return m;
        }

        // Every message runs inside a try/catch that prints the exception, as Unity's console does.
        public static bool Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = Method(b.GetType(), message);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && !b.isDestroyed && b.awoken) Send(b, message, arg);
        }

        // One frame: Start, FixedUpdate steps (each followed by physics), Start, Update, coroutines,
        // LateUpdate, end-of-frame destroys, then a pending scene load.
        public static void Step()
        {
            frameCount++;
            Time.BeginFrame();
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.inFixedStep = false;
                RunStarts();
            }
            RunStarts();
            Call("Update");
            StepCoroutines();
            Call("LateUpdate");
            Input.EndFrame();
            FlushDestroys();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (b.started || !b.awoken || b.isDestroyed || !b.enabledFlag || !b.gameObject.activeInHierarchy) continue;
                    b.started = true;
                    any = true;
                    Send(b, "Start");
                }
                if (!any) return;
            }
        }

        static void Call(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && !b.isDestroyed && b.enabledFlag && b.gameObject.activeInHierarchy)
                    Send(b, message);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!(obj is null) && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void FlushDestroys()
        {
            var queue = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (Object o in queue) DestroyNow(o);
        }

        /// <summary>
        /// No OnDestroy message is sent to any behaviour here. Unity sends OnDestroy to each
        /// destroyed behaviour that had been awoken.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    go.activeSelfFlag = false;
                    ActivationChanged(go, true);
                }
                MarkDestroyed(go);
                behaviours.RemoveAll(b => b.isDestroyed);
                go.transform.AttachRaw(null);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.awoken && b.enabledFlag && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                    StopCoroutines(b);
                }
                c.isDestroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.isDestroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.isDestroyed = true;
            foreach (Component c in go.components)
            {
                c.isDestroyed = true;
                if (c is MonoBehaviour b) StopCoroutines(b);
            }
            foreach (Transform child in go.transform.children.ToArray()) MarkDestroyed(child.gameObject);
            objects.Remove(go);
        }

        internal static void RequestScene(string name) => pendingScene = name;

        // Unloads everything not under DontDestroyOnLoad, then runs the host's builder for the scene.
        public static bool LoadSceneNow(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.isDestroyed && !go.isAsset && go.transform.parent == null && !go.persistent)
                    DestroyNow(go);
            activeScene = name;
            bool built = false;
            Build(() => built = sceneBuilder(name));
            return built;
        }

        // ----- coroutines -----
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public Coroutine handle;
            public object waiting;
            public float resumeAt;
            public int lastFrame;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            if (body == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.gameObject.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = owner, body = body, handle = new Coroutine(), lastFrame = frameCount };
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Routine r in routines.ToArray())
                if (r.owner == (object)owner) Finish(r);
        }

        static void Finish(Routine r)
        {
            routines.Remove(r);
            r.handle.isDone = true;
        }

        static void Advance(Routine r)
        {
            bool more;
            try { more = r.body.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more) { Finish(r); return; }
            r.waiting = r.body.Current;
            if (r.waiting is WaitForSeconds w) r.resumeAt = Time.time + w.seconds;
            else if (r.waiting is IEnumerator nested) r.waiting = r.owner.StartCoroutine(nested);
        }

        static bool Ready(Routine r)
        {
            switch (r.waiting)
            {
                case WaitForSeconds _: return Time.time >= r.resumeAt;
                case Coroutine c: return c.isDone;
                case WWW www: www.WaitUntilDone(); return true;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void StepCoroutines()
        {
            foreach (Routine r in routines.ToArray())
            {
                if (!routines.Contains(r) || r.lastFrame == frameCount) continue;
                if (r.owner.isDestroyed) { Finish(r); continue; }
                if (!Ready(r)) continue;
                r.lastFrame = frameCount;
                Advance(r);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool isDone;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress jumps from 0 to 1, unlike Unity, which reports fractional progress while a load
        /// runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    // Loads take effect at the end of the frame.
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);

        /// <summary>
        /// The scene is queued before the operation is returned. Setting allowSceneActivation to
        /// false therefore cannot hold it back, and the scene replaces the current one at the end
        /// of the current Step. In Unity, the load runs over several frames and activation waits
        /// while that flag is false.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Engine.RequestScene(sceneName);
            return new AsyncOperation();
        }
    }
}
