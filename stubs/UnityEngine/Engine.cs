// Stands in for the Unity engine's player loop: life cycle in the engine's order, time, coroutines,
// Instantiate and Destroy, and scene loading. The Player drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static List<GameObject> objects = new List<GameObject>();
        private static List<Behaviour> behaviours = new List<Behaviour>();
        private static List<Behaviour> pendingAwake = new List<Behaviour>();
        private static List<Object> toDestroy = new List<Object>();
        private static List<CoroutineState> coroutines = new List<CoroutineState>();
        private static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        private static readonly Dictionary<Type, MethodInfo[]> methodCache = new Dictionary<Type, MethodInfo[]>();
        private static int building;
        private static int pendingScene = -1;
        internal static bool buildingPrefab;

        public static Action<string> log = Console.WriteLine;
        public static Action<string> errorLog = Console.Error.WriteLine;
        public static int sceneIndex = -1;
        public static bool quitRequested;
        public static string dataPath = System.IO.Directory.GetCurrentDirectory();

        internal class Callbacks
        {
            public Action awake, start, update, lateUpdate, onEnable, onDisable, onDestroy;
        }

        private class CoroutineState
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public object wait;
            public float until;
            public int frame;
        }

        /// <summary>All objects that live in the scene, in creation order, roots and children alike.</summary>
        public static IEnumerable<GameObject> Objects => objects;

        public static void RegisterScene(int index, Action build) => scenes[index] = build;

        /// <summary>Runs a builder: Awake waits until it has set every field.</summary>
        public static void Build(Action build)
        {
            building++;
            try { build(); }
            finally
            {
                building--;
                if (building == 0) FlushAwake();
            }
        }

        /// <summary>A template out of the frame loop that keeps the function that built it.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            try
            {
                GameObject template = build();
                template.prefabBuilder = build;
                return template;
            }
            finally { buildingPrefab = was; }
        }

        public static void LoadScene(int index)
        {
            UnloadAll();
            sceneIndex = index;
            Build(scenes[index]);
        }

        internal static void RequestScene(int index)
        {
            if (!scenes.ContainsKey(index)) throw new ArgumentException("Scene " + index + " is not in the build");
            pendingScene = index;
        }

        /// <summary>Destroys every object and forgets the time and input, for a fresh start.</summary>
        public static void Reset()
        {
            UnloadAll();
            sceneIndex = -1;
            quitRequested = false;
            Time.Reset();
            Input.Reset();
        }

        private static void UnloadAll()
        {
            foreach (GameObject go in new List<GameObject>(objects))
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            pendingAwake.Clear();
            toDestroy.Clear();
            coroutines.Clear();
            pendingScene = -1;
        }

        internal static void Added(Behaviour b)
        {
            if (b.gameObject.isPrefab) return;
            b.callbacks = MakeCallbacks(b);
            behaviours.Add(b);
            if (building > 0) pendingAwake.Add(b);
            else if (b.gameObject.activeInHierarchy) Wake(b);
        }

        private static Callbacks MakeCallbacks(Behaviour b)
        {
            Type type = b.GetType();
            if (!methodCache.TryGetValue(type, out MethodInfo[] methods))
            {
                string[] names = { "Awake", "Start", "Update", "LateUpdate", "OnEnable", "OnDisable", "OnDestroy" };
                methods = new MethodInfo[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    for (Type t = type; t != null && methods[i] == null; t = t.BaseType)
                        methods[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methodCache[type] = methods;
            }
            Action Make(MethodInfo m) => m == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), b, m);
            return new Callbacks
            {
                awake = Make(methods[0]), start = Make(methods[1]), update = Make(methods[2]),
                lateUpdate = Make(methods[3]), onEnable = Make(methods[4]), onDisable = Make(methods[5]),
                onDestroy = Make(methods[6])
            };
        }

        private static void FlushAwake()
        {
            while (pendingAwake.Count > 0)
            {
                List<Behaviour> list = pendingAwake;
                pendingAwake = new List<Behaviour>();
                foreach (Behaviour b in list)
                    if (!b.destroyed && !b.awoken && b.gameObject.activeInHierarchy) Wake(b);
            }
        }

        private static void Wake(Behaviour b)
        {
            b.awoken = true;
            Call(b.callbacks.awake, b);
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b.callbacks.onEnable, b);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.isPrefab) return;
            foreach (Component c in new List<Component>(go.components))
            {
                if (!(c is Behaviour b) || b.destroyed || b.callbacks == null) continue;
                if (nowActive)
                {
                    if (!b.awoken) { if (building == 0) Wake(b); }
                    else if (b.enabled) Call(b.callbacks.onEnable, b);
                }
                else if (b.awoken && b.enabled) Call(b.callbacks.onDisable, b);
            }
            foreach (Transform child in new List<Transform>(go.transform.children))
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
        }

        internal static void Call(Action a, Behaviour b)
        {
            if (a == null) return;
            try { a(); }
            catch (Exception e) { errorLog(e.GetType().Name + ": " + e.Message + " (in " + b.GetType().Name + ")\n" + e.StackTrace); }
        }

        internal static T Instantiate<T>(T original, Transform parent, bool worldSpace, Action<GameObject> place) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null || source.prefabBuilder == null)
                throw new ArgumentException("Instantiate needs a prefab template: " + original);
            GameObject copy = null;
            Build(() =>
            {
                copy = source.prefabBuilder();
                copy.prefabBuilder = source.prefabBuilder;
                copy.transform.SetParent(parent, worldSpace);
                place?.Invoke(copy);
            });
            if (original is GameObject) return copy as T;
            return (T)(object)copy.GetComponent<T>();
        }

        internal static List<T> FindAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) { found.Add(g); continue; }
                foreach (Component c in go.components)
                    if (!c.destroyed && c is T t) found.Add(t);
            }
            return found;
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ActiveChanged(go, false);
                MarkDestroyed(go);
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.awoken)
                {
                    if (b.enabled && c.gameObject.activeInHierarchy) Call(b.callbacks.onDisable, b);
                    Call(b.callbacks.onDestroy, b);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                if (c is Behaviour b && b.awoken) Call(b.callbacks.onDestroy, b);
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            CoroutineState state = new CoroutineState { owner = owner, routine = routine };
            if (Step(state)) coroutines.Add(state);
            return new Coroutine();
        }

        /// <summary>Runs the routine to its next yield; false once it has ended.</summary>
        private static bool Step(CoroutineState state)
        {
            bool more;
            try { more = state.routine.MoveNext(); }
            catch (Exception e)
            {
                errorLog(e.GetType().Name + ": " + e.Message + " (in a coroutine of " + state.owner.GetType().Name + ")\n" + e.StackTrace);
                return false;
            }
            if (!more) return false;
            state.wait = state.routine.Current;
            state.frame = Time.frameCount;
            if (state.wait is WaitForSecondsRealtime real) state.until = Time.unscaledTime + real.seconds;
            return true;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (CoroutineState state in new List<CoroutineState>(coroutines))
            {
                if (!coroutines.Contains(state)) continue;
                if (state.owner.destroyed || !state.owner.gameObject.activeInHierarchy) { coroutines.Remove(state); continue; }
                bool ready;
                if (state.wait is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame) ready = false;
                else if (state.wait is WaitForSecondsRealtime) ready = Time.unscaledTime >= state.until;
                else ready = state.frame < Time.frameCount;
                if (ready && !Step(state)) coroutines.Remove(state);
            }
        }

        /// <summary>One frame of 1/60 s: Start, Update, coroutines, LateUpdate, end of frame, Destroy, scene swap.</summary>
        public static void Frame()
        {
            Time.Advance();
            for (int round = 0; round < 10; round++)
            {
                bool any = false;
                foreach (Behaviour b in behaviours.ToArray())
                {
                    if (b.started || !b.awoken || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    any = true;
                    Call(b.callbacks.start, b);
                }
                if (!any) break;
            }
            Behaviour[] current = behaviours.ToArray();
            foreach (Behaviour b in current)
                if (b.started && b.callbacks.update != null && b.isActiveAndEnabled) Call(b.callbacks.update, b);
            RunCoroutines(false);
            foreach (Behaviour b in current)
                if (b.started && b.callbacks.lateUpdate != null && b.isActiveAndEnabled) Call(b.callbacks.lateUpdate, b);
            RunCoroutines(true);
            if (toDestroy.Count > 0)
            {
                List<Object> list = toDestroy;
                toDestroy = new List<Object>();
                foreach (Object o in list) DestroyNow(o);
                objects.RemoveAll(o => o.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            Input.EndFrame();
            if (pendingScene >= 0) LoadScene(pendingScene);
        }
    }

    public class Coroutine { }

    public class WaitForEndOfFrame { }

    public class WaitForSecondsRealtime
    {
        public readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        private static float scale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = Mathf.Max(0f, value); }
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Engine.FrameTime;
            unscaledTime += unscaledDeltaTime;
            deltaTime = Engine.FrameTime * scale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            scale = 1f;
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The swap happens at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
    }
}
