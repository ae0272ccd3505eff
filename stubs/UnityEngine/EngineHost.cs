// Stand-in for the Unity engine's player loop and scene loading (EngineHost is host-facing, not Unity's
// API; SceneManager and Scene are Unity's), not Unity's code. The host registers scene builders, loads
// a scene and steps frames; each frame runs inside the loop's own TaskScheduler, so Task continuations
// (ContinueWith) queued by scripts run on the loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Game time per frame.</summary>
        public static float FrameStep = 1f / 60f;

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<Action> posted = new List<Action>();
        static readonly LoopScheduler scheduler = new LoopScheduler();
        /// <summary>The loop's scheduler: what runs there runs on the main thread.</summary>
        internal static TaskScheduler MainThread { get { return scheduler; } }
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static string activeScene = "";
        /// <summary>building: objects being made (a scene or an Instantiate copy) wait for their Awake;
        /// buildingPrefab: objects made now are prefabs; inFrame: a frame is running.</summary>
        internal static bool building, buildingPrefab, inFrame;
        [ThreadStatic] static bool onLoop;

        /// <summary>The live root objects (the scene's and the DontDestroyOnLoad ones), in creation order.</summary>
        public static GameObject[] Roots { get { return roots.ToArray(); } }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Loads at once: the scene's objects (but DontDestroyOnLoad ones) go, the builder runs,
        /// then Awake/OnEnable for the new objects, parents before children.</summary>
        public static void LoadScene(string name) { OnLoop(() => ReplaceScene(name)); }

        /// <summary>Objects made inside <paramref name="make"/> are prefabs: their scripts never run.</summary>
        public static T BuildPrefab<T>(Func<T> make)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            try { return make(); }
            finally { buildingPrefab = was; }
        }

        /// <summary>Runs <paramref name="a"/> on the loop at the start of the next frame (any thread may post).</summary>
        public static void Post(Action a) { lock (posted) posted.Add(a); }

        public static void Step() { OnLoop(Frame); }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Reset()
        {
            scenes.Clear();
            lock (posted) posted.Clear();
            scheduler.Clear();
            foreach (var root in roots) MarkDestroyed(root);   // a new process: what the old one held is gone
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear(); loads.Clear();
            activeScene = "";
            building = buildingPrefab = false;
            FrameStep = 1f / 60f;
            Time.now = 0; Time.frameCount = 0; Time.timeScale = 1f;
            Input.Reset();
        }

        /// <summary>Runs <paramref name="a"/> as a task on the loop's scheduler, here and now (the host's commands
        /// run so, as a player's input does, so that their continuations come back to the loop).</summary>
        public static void OnLoop(Action a)
        {
            if (onLoop) { a(); return; }
            onLoop = true;
            try
            {
                var task = new Task(a);
                task.RunSynchronously(scheduler);
                if (task.IsFaulted) ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
            }
            finally { onLoop = false; }
        }

        /// <summary>Posted actions and queued continuations, scene loads, Start, Update, coroutines, continuations,
        /// destroys; then input phases move on and time advances.</summary>
        static void Frame()
        {
            inFrame = true;
            try
            {
                Action[] now;
                lock (posted) { now = posted.ToArray(); posted.Clear(); }
                foreach (var a in now)
                {
                    try { a(); } catch (Exception e) { Log(e); }
                }
                scheduler.Drain();
                foreach (var op in loads.ToArray())
                {
                    if (op.progress < 0.85f) { op.progress += 0.3f; continue; }
                    loads.Remove(op);
                    try { ReplaceScene(op.sceneName); } catch (Exception e) { Log(e); }
                    op.progress = 1f;
                    op.isDone = true;
                }
                foreach (var b in behaviours.ToArray())
                    if (b.live && !b.started)
                    {
                        b.started = true;
                        var r = Call(b, "Start") as System.Collections.IEnumerator;
                        if (r != null) b.StartCoroutine(r);
                    }
                foreach (var b in behaviours.ToArray())
                    if (b.live && b.started) Call(b, "Update");
                foreach (var c in coroutines.ToArray())
                    if (c.Ready()) c.Advance();
                coroutines.RemoveAll(c => c.done);
                scheduler.Drain();
                for (int guard = 0; pendingDestroy.Count > 0 && guard < 100; guard++)
                {
                    var list = pendingDestroy.ToArray();
                    pendingDestroy.Clear();
                    foreach (var o in list) DestroyNow(o);
                }
            }
            finally { inFrame = false; }
            Input.EndFrame();
            Time.now += FrameStep * Time.timeScale;
            Time.frameCount++;
        }

        static void ReplaceScene(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build)) throw new ArgumentException("No scene registered as '" + name + "'.");
            foreach (var root in roots.ToArray()) if (!root.keep) DestroyNow(root);
            activeScene = name;
            bool was = building;
            building = true;
            try { build(); }
            finally { building = was; }
            foreach (var root in roots.ToArray()) Sync(root);
        }

        internal static bool HasScene(string name) { return scenes.ContainsKey(name); }

        /// <summary>Awake/OnEnable/OnDisable for the tree of <paramref name="go"/> as it now stands, parents first.</summary>
        internal static void Sync(GameObject go)
        {
            if (go.destroyed || go.prefab || building) return;
            foreach (var c in go.components.ToArray()) (c as MonoBehaviour)?.Sync();
            foreach (var child in go.transform.children.ToArray())
                if (child.parent == go.transform) Sync(child.gameObject);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            if (go == null)
            {
                var c = (Component)o;
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                (c as MonoBehaviour)?.Kill();
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            var tree = new List<GameObject>();
            Gather(go.transform, tree);
            foreach (var g in tree)
                foreach (var c in g.components.ToArray()) (c as MonoBehaviour)?.Kill();
            go.transform.Detach();
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            var tree = new List<GameObject>();
            Gather(go.transform, tree);
            foreach (var g in tree)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
        }

        static void Gather(Transform t, List<GameObject> tree)
        {
            tree.Add(t.gameObject);
            foreach (var child in t.children) Gather(child, tree);
        }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>Calls the script's own parameterless method of that name (private too), if it has one.</summary>
        internal static object Call(MonoBehaviour b, string name)
        {
            var key = new KeyValuePair<Type, string>(b.GetType(), name);
            MethodInfo m;
            if (!messages.TryGetValue(key, out m))
            {
                for (Type t = key.Key; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            return m == null ? null : Invoke(b, m, null);
        }

        /// <summary>A script's exception is logged and the frame goes on, as in the engine.</summary>
        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Log(e); return null; }
        }

        /// <summary>Full text to the log file, "Type: message" to the host as an error.</summary>
        internal static void Log(Exception e) { Debug.LogException(e); }

        /// <summary>Runs queued tasks only when drained by the loop, or inline on the loop's thread.</summary>
        sealed class LoopScheduler : TaskScheduler
        {
            readonly List<Task> queue = new List<Task>();

            protected override void QueueTask(Task task) { lock (queue) queue.Add(task); }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                return onLoop && !taskWasPreviouslyQueued && TryExecuteTask(task);
            }

            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }

            public override int MaximumConcurrencyLevel { get { return 1; } }

            internal void Drain()
            {
                for (int guard = 0; guard < 1000; guard++)
                {
                    Task[] ready;
                    lock (queue) { ready = queue.ToArray(); queue.Clear(); }
                    if (ready.Length == 0) return;
                    foreach (var t in ready) TryExecuteTask(t);
                }
            }

            internal void Clear() { lock (queue) queue.Clear(); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        /// <summary>The scene's root objects (DontDestroyOnLoad ones are not the scene's, as in the engine).</summary>
        public GameObject[] GetRootGameObjects() { return EngineHost.roots.FindAll(g => !g.keep).ToArray(); }
    }

    public static class SceneManager
    {
        /// <summary>Progresses over a few frames, then replaces the scene (see EngineHost.LoadScene);
        /// null and logged when no such scene is registered.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!EngineHost.HasScene(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation { sceneName = sceneName };
            EngineHost.loads.Add(op);
            return op;
        }

        public static Scene GetActiveScene() { return new Scene { name = EngineHost.activeScene }; }
    }
}
