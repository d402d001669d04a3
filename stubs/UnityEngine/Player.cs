// Unity engine stand-in: the player's host loop (start, frames, script messages, coroutines) and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Action> posted = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool started;

        internal static int frameCount;

        /// <summary>Loads the application's assemblies, runs the runtime initializers and advances one frame.</summary>
        public static void Start()
        {
            if (started) return;
            started = true;
            LoadAssemblies();
            var inits = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name == "UnityEngine" || a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine"))
                .SelectMany(Types)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null)
                .ToList();
            foreach (var type in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad })
                foreach (var (m, _) in inits.Where(x => x.a.loadType == type))
                    Run(() => m.Invoke(null, null));
            Frame();
        }

        /// <summary>Advances one frame: queued main-thread work, Awake/Start, Update and coroutines.</summary>
        public static void Frame()
        {
            Time.Advance();
            frameCount++;
            List<Action> actions;
            lock (posted)
            {
                actions = posted.ToList();
                posted.Clear();
            }
            foreach (var a in actions) Run(a);
            foreach (var mb in behaviours.ToList())
            {
                if (mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                if (!mb.awoken) Awake(mb);
                if (!mb.started)
                {
                    mb.started = true;
                    // The value Start returns is dropped, so an IEnumerator Start never runs as a
                    // coroutine, unlike in Unity.
                    Invoke(mb, "Start", null);
                }
            }
            // Only Update is called here. Unity also calls FixedUpdate and LateUpdate in its loop.
            foreach (var mb in behaviours.ToList())
                if (!mb.destroyed && mb.started && mb.enabled && mb.gameObject.activeInHierarchy)
                    Invoke(mb, "Update", null);
            foreach (var c in coroutines.ToList())
                if (!c.done && c.steppedFrame != frameCount) Step(c);
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs frames about 10 ms apart until done() is true (true) or the timeout passes (false).</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 10f)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                Frame();
                if (done()) return true;
                if (sw.Elapsed.TotalSeconds >= timeoutSeconds) return false;
                Thread.Sleep(10);
            }
        }

        /// <summary>Queues an action (from any thread) to run on the frame loop during the next Frame().</summary>
        public static void Post(Action action)
        {
            lock (posted) posted.Add(action);
        }

        static void LoadAssemblies()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (loaded.Contains(Path.GetFileNameWithoutExtension(dll))) continue;
                try
                {
                    var a = Assembly.LoadFrom(dll);
                    loaded.Add(a.GetName().Name);
                }
                catch (BadImageFormatException)
                {
                }
                catch (FileLoadException)
                {
                }
            }
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Register(MonoBehaviour mb) => behaviours.Add(mb);

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Invoke(mb, "Awake", null);
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) Awake(mb);
            foreach (var child in go.transform.children.ToList()) AwakeTree(child.gameObject);
        }

        internal static void StopCoroutinesOfTree(GameObject go)
        {
            StopCoroutines(c => IsUnder(c.owner.gameObject, go));
        }

        static bool IsUnder(GameObject go, GameObject root)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.gameObject == root) return true;
            return false;
        }

        internal static void DestroyBehaviour(MonoBehaviour mb)
        {
            StopCoroutines(c => c.owner == mb);
            behaviours.Remove(mb);
            if (mb.awoken) Invoke(mb, "OnDestroy", null);
        }

        /// <summary>Calls a script message by name (private allowed); exceptions are logged.</summary>
        internal static object Invoke(object target, string name, object arg)
        {
            var type = target.GetType();
            MethodInfo m;
            lock (methods)
            {
                if (!methods.TryGetValue((type, name), out m))
                {
                    for (var t = type; t != null && m == null; t = t.BaseType)
                        m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                            .OrderBy(x => x.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1)
                            .FirstOrDefault();
                    methods[(type, name)] = m;
                }
            }
            if (m == null) return null;
            object result = null;
            Run(() => result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }));
            return result;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var c = new Coroutine { owner = owner, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines.Where(match).ToList()) c.done = true;
        }

        static void Step(Coroutine c)
        {
            c.steppedFrame = frameCount;
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
            {
                c.done = true;
                return;
            }
            while (!c.done)
            {
                if (c.waitUntil != null)
                {
                    if (!c.waitUntil()) return;
                    c.waitUntil = null;
                }
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        var at = Time.time + w.seconds;
                        c.waitUntil = () => Time.time >= at;
                        return;
                    case Coroutine other:
                        c.waitUntil = () => other.done;
                        return;
                    case AsyncOperation op:
                        c.waitUntil = () => op.isDone;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double last = -1;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        /// <summary>
        /// There is no timeScale, so this always equals deltaTime. In Unity it differs when
        /// timeScale is not 1.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance()
        {
            var now = clock.Elapsed.TotalSeconds;
            // The gap between frames is not clamped: a 5-second stall gives deltaTime 5. Unity
            // caps deltaTime at Time.maximumDeltaTime.
            deltaTime = last < 0 ? 0.02f : (float)(now - last);
            last = now;
            time += deltaTime;
        }
    }
}
