// Stand-in for the Unity player loop: the host's handle on the world (frames, simulated clock, scenes, prefabs),
// coroutines, Invoke, end-of-frame destruction and the synchronization context for await.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        internal static readonly List<GameObject> Roots = new();
        internal static string ActiveScene = "";
        private static readonly List<Coroutine> Coroutines = new();
        private static readonly List<(float at, Action action)> Timers = new();
        private static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> Invokes = new();
        private static readonly List<Object> DestroyQueue = new();
        private static readonly Queue<Action> NextFrameQueue = new();
        private static readonly FrameContext Context = new();
        private static string _pendingScene;

        /// <summary>The build list: scene names in build order.</summary>
        public static List<string> Scenes { get; } = new();
        /// <summary>What each scene holds: the host builds its objects when it loads.</summary>
        public static Dictionary<string, Action> SceneBuilders { get; } = new();
        /// <summary>Prefabs the host registers, by resource path.</summary>
        public static Dictionary<string, GameObject> Prefabs { get; } = new();
        public static string DataRoot { get; set; } = AppContext.BaseDirectory;
        public static string ResourcesRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>URLs that Application.OpenURL was asked to open, and whether Application.Quit was called.</summary>
        public static List<string> OpenedUrls { get; } = new();
        public static bool QuitRequested { get; set; }
        /// <summary>Resets hooks of other stand-ins (localization, web camera...).</summary>
        public static event Action Resetting;

        public static void Reset()
        {
            foreach (var go in Roots.ToArray()) DestroyNow(go);
            Roots.Clear(); Coroutines.Clear(); Timers.Clear(); Invokes.Clear(); DestroyQueue.Clear(); NextFrameQueue.Clear();
            Scenes.Clear(); SceneBuilders.Clear(); Prefabs.Clear(); OpenedUrls.Clear();
            QuitRequested = false; _pendingScene = null; ActiveScene = "";
            SceneManagement.SceneManager.ClearHandlers();
            Application.ResetState();
            PlayerPrefs.Reload();
            Input.Clear();
            Time.Reset();
            Resetting?.Invoke();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>Starts the first scene of the build list (or the one named) as the player does.</summary>
        public static void Start(string scene = null)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            LoadNow(scene ?? Scenes.FirstOrDefault() ?? "");
        }

        internal static bool MakingPrefab;

        /// <summary>Builds a prefab asset: objects made inside <paramref name="build"/> stay out of the scene and run no scripts.</summary>
        public static GameObject MakePrefab(string name, Action<GameObject> build = null)
        {
            MakingPrefab = true;
            try
            {
                var root = new GameObject(name);
                build?.Invoke(root);
                return root;
            }
            finally { MakingPrefab = false; }
        }

        public static void NextFrame(Action action) => NextFrameQueue.Enqueue(action);
        internal static void After(float seconds, Action action) => Timers.Add((Time.time + seconds, action));

        public static void Frame(float dt = 1f / 30f)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            Time.Advance(dt);
            int n = NextFrameQueue.Count;
            for (int i = 0; i < n; i++) Guard(NextFrameQueue.Dequeue());
            var behaviours = AllGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.Components.OfType<Behaviour>()).ToList();
            foreach (var b in behaviours.OfType<MonoBehaviour>())
                if (b.isActiveAndEnabled && !b.Started) { b.Started = true; CallMessage(b, "Start"); }
            foreach (var b in behaviours.OfType<MonoBehaviour>())
                if (b.isActiveAndEnabled && b.Started) CallMessage(b, "Update");
            foreach (var b in behaviours) if (b.isActiveAndEnabled) Guard(b.EngineUpdate);
            foreach (var t in Timers.Where(t => t.at <= Time.time).ToList()) { Timers.Remove(t); Guard(t.action); }
            RunInvokes();
            StepCoroutines(false);
            foreach (var b in behaviours.OfType<MonoBehaviour>())
                if (b.isActiveAndEnabled && b.Started) CallMessage(b, "LateUpdate");
            Context.Run();
            StepCoroutines(true);
            foreach (var o in DestroyQueue.ToList()) DestroyNow(o);
            DestroyQueue.Clear();
            Input.EndFrame();
            if (_pendingScene != null) { var s = _pendingScene; _pendingScene = null; LoadNow(s); }
        }

        public static void Run(float seconds, float dt = 1f / 30f)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-5f) Frame(dt);
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds = 30f, float dt = 1f / 30f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!done())
            {
                if (Time.unscaledTime >= end) return false;
                Frame(dt);
            }
            return true;
        }

        /// <summary>A deep link arriving while the app runs.</summary>
        public static void DeepLink(string url) => Application.RaiseDeepLink(url);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var root in Roots.ToArray())
                foreach (var go in Walk(root))
                    yield return go;
        }
        private static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (go.Destroyed) yield break;
            yield return go;
            foreach (Transform c in go.transform)
                foreach (var g in Walk(c.gameObject))
                    yield return g;
        }

        // ---- scenes ----
        internal static void RequestScene(string name) => _pendingScene = name;

        private static void LoadNow(string name)
        {
            foreach (var go in Roots.Where(r => r.Scene != DontDestroyScene).ToArray()) DestroyNow(go);
            ActiveScene = name;
            if (SceneBuilders.TryGetValue(name, out var build)) Guard(build);
            Debug.Log($"[Engine] Scene loaded: {name}");
            SceneManagement.SceneManager.RaiseLoaded(new SceneManagement.Scene(name));
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object o) { if (!DestroyQueue.Contains(o)) DestroyQueue.Add(o); }

        internal static void DestroyNow(Object o)
        {
            if (o.Destroyed) return;
            switch (o)
            {
                case GameObject go:
                    foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                    foreach (var c in go.Components.ToArray()) if (c is not Transform) DestroyNow(c);
                    go.Destroyed = true;
                    go.transform.Destroyed = true;
                    go.transform.SetParentRaw(null);
                    Roots.Remove(go);
                    break;
                case Transform:
                    DestroyNow(((Component)o).gameObject);
                    break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        if (b.Enabled) { b.Enabled = false; CallMessage(b, "OnDisable"); }
                        if (b.Awoken) CallMessage(b, "OnDestroy");
                        StopCoroutines(b);
                        Invokes.RemoveAll(i => i.owner == (object)b);
                    }
                    c.Destroyed = true;
                    c.gameObject.Components.Remove(c);
                    break;
                default:
                    o.Destroyed = true;
                    break;
            }
        }

        // ---- messages ----
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache = new();

        internal static void CallMessage(object target, string message)
        {
            var type = target.GetType();
            if (!MessageCache.TryGetValue((type, message), out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                MessageCache[(type, message)] = m;
            }
            if (m == null) return;
            var result = Guard(() => m.Invoke(target, null));
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        internal static object Guard(Func<object> f)
        {
            try { return f(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException { InnerException: { } inner } ? inner : e); return null; }
        }
        internal static void Guard(Action a) => Guard(() => { a(); return null; });

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            Invokes.Add((owner, method, Time.time + delay, repeat));
        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            Invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            Invokes.Any(i => i.owner == (object)owner && i.method == method);

        private static void RunInvokes()
        {
            foreach (var inv in Invokes.Where(i => i.at <= Time.time).ToList())
            {
                Invokes.Remove(inv);
                if (!inv.owner) continue;
                if (inv.repeat > 0) Invokes.Add((inv.owner, inv.method, inv.at + inv.repeat, inv.repeat));
                var m = inv.owner.GetType().GetMethod(inv.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m == null) Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called.");
                else Guard(() => m.Invoke(inv.owner, null));
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) co.Done = true; }
        internal static void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Coroutines.Where(c => c.Root == routine)) co.Done = true;
        }
        internal static void StopCoroutines(Behaviour owner)
        {
            foreach (var co in Coroutines.Where(c => c.Owner == owner)) co.Done = true;
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in Coroutines.ToList())
            {
                // A coroutine that yielded during this frame resumes on a later one, as in Unity.
                if (co.Done || co.Waiting is WaitForEndOfFrame != endOfFrame || (!endOfFrame && co.YieldFrame == Time.frameCount)) continue;
                if (Ready(co.Waiting)) Advance(co);
            }
            Coroutines.RemoveAll(c => c.Done);
        }

        private static bool Ready(object waiting) => waiting switch
        {
            null => true,
            WaitForEndOfFrame => true,
            WaitForSeconds w => Time.time >= w.Until,
            WaitForSecondsRealtime w => Time.unscaledTime >= w.Until,
            CustomYieldInstruction c => !c.keepWaiting,
            Coroutine c => c.Done,
            AsyncOperation a => a.isDone,
            _ => true,
        };

        private static void Advance(Coroutine co)
        {
            while (!co.Done)
            {
                if (!co.Owner || !co.Owner.gameObject.activeInHierarchy) { co.Done = true; break; }
                var top = co.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Done = true; break; }
                if (!more)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) co.Done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && y is not CustomYieldInstruction) { co.Stack.Push(nested); continue; }
                if (y is WaitForSeconds w) w.Until = Time.time + w.Seconds;
                if (y is WaitForSecondsRealtime wr) wr.Until = Time.unscaledTime + wr.Seconds;
                co.Waiting = y;
                co.YieldFrame = Time.frameCount;
                break;
            }
        }

        // Runs await continuations inside the frame loop.
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> _posts = new();
            public override void Post(SendOrPostCallback d, object state) { lock (_posts) _posts.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public void Run()
            {
                int n;
                lock (_posts) n = _posts.Count;
                for (int i = 0; i < n; i++)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (_posts) item = _posts.Dequeue();
                    Guard(() => item.d(item.s));
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new();
        internal object Waiting;
        internal int YieldFrame;
        internal bool Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { Owner = owner; Root = routine; Stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        internal float Until;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    /// <summary>
    /// In Unity this class derives from CustomYieldInstruction and counts real time; here it is a
    /// plain YieldInstruction, and it waits on the simulated unscaledTime that only Engine.Frame
    /// advances.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;
        internal float Until;
        public WaitForSecondsRealtime(float seconds) => Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool _done;
        private Action<AsyncOperation> _completed;
        public virtual bool isDone => _done;
        /// <summary>
        /// This reports only 0 or 1, unlike Unity, where an operation such as a scene load also
        /// reports values in between.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else _completed += value; }
            remove => _completed -= value;
        }
        protected internal void Complete() { _done = true; _completed?.Invoke(this); }
    }

    /// <summary>
    /// Every clock here moves only by the dt that the host passes to Engine.Frame, never by
    /// wall-clock time as in Unity.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// In Unity this is real time since the player started; in this stub it is the same
        /// simulated value as unscaledTime.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// In Unity this restarts when a scene loads; in this stub it is simply Time.time, and
        /// scene loads never reset it.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }
        /// <summary>
        /// Unity caps deltaTime at Time.maximumDeltaTime; this stub has no cap, so a large dt
        /// passes through unchanged, scaled only by timeScale.
        /// </summary>
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
            frameCount++;
        }
    }
}
