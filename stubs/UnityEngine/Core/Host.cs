// Stand-in for the Unity engine: the host's part. Keeps the world (every live GameObject), runs the
// simulated frame loop (Start, FixedUpdate with physics hooks, Update, coroutines, LateUpdate, OnGUI, end of
// frame destroys), sends messages by name, loads scenes through builders that the host registers, and
// resets everything between runs. Time never comes from the wall clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        static float fixedAccumulator;

        internal static event Action Resetting;
        internal static event Action FrameStarting;
        internal static event Action FixedStepDone;
        internal static event Action FrameEnded;

        /// <summary>While true, new GameObjects are assets (prefabs): no callbacks, not found by Find.</summary>
        public static bool CreatingAssets { get; set; }

        /// <summary>Builds the named scene's objects; called by SceneManager.LoadScene after the old scene is gone.</summary>
        public static Action<string> SceneBuilder { get; set; }

        public static string ActiveScene { get; set; } = "Game";

        public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>The project's script execution order: lower runs first, unlisted types at 0, then creation order.</summary>
        public static Dictionary<Type, int> ExecutionOrder { get; } = new Dictionary<Type, int>();

        public static bool QuitRequested { get; private set; }

        /// <summary>Every line the game logged since the last reset.</summary>
        public static List<string> Log { get; } = new List<string>();

        public static List<Exception> Exceptions { get; } = new List<Exception>();

        public static bool EchoLog { get; set; } = true;

        /// <summary>Creates a prefab: a GameObject marked as an asset.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true);

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) go.DestroyNow();
            objects.Clear();
            componentCache.Clear();
            receivers.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            pendingScene = null;
            fixedAccumulator = 0;
            Time.Reset();
            Log.Clear();
            Exceptions.Clear();
            QuitRequested = false;
            CreatingAssets = false;
            SceneBuilder = null;
            ActiveScene = "Game";
            SystemLanguage = SystemLanguage.English;
            Resetting?.Invoke();
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-5f && !QuitRequested; t += deltaTime) Frame(deltaTime);
        }

        public static void RunUntil(Func<bool> condition, float maxSeconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < maxSeconds && !condition() && !QuitRequested; t += deltaTime) Frame(deltaTime);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            FrameStarting?.Invoke();
            Time.BeginFrame(deltaTime);
            ForEachComponent("Start", (c, m) => { if (!c.started) { c.started = true; SendStart(c, m); } });

            fixedAccumulator += Time.deltaTime;
            // No cap limits how many fixed steps one frame may run, unlike Unity, which clamps the
            // time a frame may add by Time.maximumDeltaTime; a single frame of 1 second at the
            // default 0.02 step runs 50 FixedUpdates.
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                ForEachComponent("FixedUpdate", Call);
                FixedStepDone?.Invoke();
                ResumeCoroutines(Phase.Fixed);
                Time.EndFixedStep();
            }

            ForEachComponent("Update", Call);
            ResumeCoroutines(Phase.Update);
            ForEachComponent("LateUpdate", Call);
            ForEachComponent("OnGUI", Call);
            ResumeCoroutines(Phase.EndOfFrame);

            foreach (var d in pendingDestroys.Where(d => d.time <= Time.time).ToArray())
            {
                pendingDestroys.Remove(d);
                d.obj.DestroyNow();
            }
            FrameEnded?.Invoke();
            if (pendingScene != null) LoadPendingScene();
        }

        /// <summary>Ends the run as Application.Quit does: every live object gets OnApplicationQuit.</summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            foreach (Component c in AllComponents<Component>().ToArray()) Send(c, "OnApplicationQuit");
        }

        static void SendStart(Component c, MethodInfo m)
        {
            if (m.Invoke(c, null) is System.Collections.IEnumerator routine && c is MonoBehaviour mb)
                mb.StartCoroutine(routine);
        }

        static void Call(Component c, MethodInfo m) => m.Invoke(c, null);

        static readonly Dictionary<string, (int version, (Component, MethodInfo, bool)[] list)> receivers = new Dictionary<string, (int, (Component, MethodInfo, bool)[])>();

        /// <summary>
        /// Calls the message on every live component that has it, in execution order; a component with a Start
        /// gets no other message before it. The list is rebuilt when the world changes.
        /// </summary>
        static void ForEachComponent(string message, Action<Component, MethodInfo> action)
        {
            if (!receivers.TryGetValue(message, out var cached) || cached.version != worldVersion)
            {
                var list = new List<(Component, MethodInfo, bool)>();
                foreach (GameObject go in objects)
                    foreach (Component c in go.components)
                        if (Find(c.GetType(), message) is MethodInfo m && m.GetParameters().Length == 0) list.Add((c, m, Find(c.GetType(), "Start") != null));
                receivers[message] = cached = (worldVersion, list.OrderBy(r => ExecutionOrder.TryGetValue(r.Item1.GetType(), out int order) ? order : 0).ToArray());
            }
            foreach (var (c, m, hasStart) in cached.list)
            {
                if (c.destroyed || !c.awakened || !c.IsEnabledForMessages || !c.gameObject.activeInHierarchy) continue;
                if (message == "Start" ? c.started : hasStart && !c.started) continue;
                try { action(c, m); }
                catch (TargetInvocationException e) { LogException(e.InnerException); }
                catch (Exception e) { LogException(e); }
            }
        }

        static void ResumeCoroutines(Phase phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Done || c.Owner.destroyed || !c.Owner.gameObject.activeInHierarchy) { c.Stop(); coroutines.Remove(c); continue; }
                if (c.ReadyIn(phase)) c.Advance();
                if (c.Done) coroutines.Remove(c);
            }
        }

        internal static void Track(Coroutine c) => coroutines.Add(c);

        static int worldVersion;
        static readonly Dictionary<Type, (int version, Array items)> componentCache = new Dictionary<Type, (int, Array)>();

        internal static void Register(GameObject go) { objects.Add(go); worldVersion++; }

        internal static void Unregister(GameObject go) { objects.Remove(go); worldVersion++; }

        internal static void Register(Component c) => worldVersion++;

        internal static void Unregister(Component c) => worldVersion++;

        internal static IEnumerable<GameObject> LiveGameObjects() => objects.Where(g => !g.destroyed);

        /// <summary>Live (not asset, not destroyed) components of type T, on active and inactive objects.</summary>
        internal static IEnumerable<T> AllComponents<T>() where T : class
        {
            if (componentCache.TryGetValue(typeof(T), out var cached) && cached.version == worldVersion) return (T[])cached.items;
            T[] items = objects.SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToArray();
            componentCache[typeof(T)] = (worldVersion, items);
            return items;
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            pendingDestroys.Add((obj, time));
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) Wake(c);
            foreach (Transform child in go.transform) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.enabledState) { c.enabledState = false; Send(c, "OnDisable"); }
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
            foreach (Transform child in go.transform) Deactivate(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awakened) { c.awakened = true; Send(c, "Awake"); }
            if (!c.destroyed && c.IsEnabledForMessages && !c.enabledState && c.gameObject.activeInHierarchy) { c.enabledState = true; Send(c, "OnEnable"); }
        }

        /// <summary>Calls a message method by name on every enabled MonoBehaviour of the object.</summary>
        internal static void SendMessage(GameObject go, string method, params object[] args)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.enabled && mb.awakened && !mb.destroyed) Send(c, method, args);
        }

        internal static void Send(object target, string method, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), method);
            // A missing method, or one whose parameter count differs from the arguments, is
            // skipped silently, whereas Unity's SendMessage logs an error by default when no
            // receiver is found.
            if (m == null || m.GetParameters().Length != args.Length) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        static MethodInfo Find(Type type, string method)
        {
            if (messageCache.TryGetValue((type, method), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == method && !m.IsAbstract);
            return messageCache[(type, method)] = found;
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogError(e.ToString());
        }

        internal static void RequestScene(string name) => pendingScene = name;

        static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray()) go.DestroyNow();
            ActiveScene = name;
            SceneBuilder?.Invoke(name);
        }
    }
}
