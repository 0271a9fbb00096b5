// Stand-in for Unity's player loop and runtime services (UnityEngine: Time, Application, Debug, Cursor, Screen,
// coroutines and yield instructions; UnityEngine.SceneManagement: SceneManager, Scene). EngineLoop is the part a
// host drives: it boots the game, runs frames in Unity's order and tears everything down between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 unless something assigns it, whereas Unity's Screen.width and
        /// height are read-only and report the real window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        private static string _persistentDataPath;

        /// <summary>Where saves live, made on first use as Unity does; the host or a test may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get => System.IO.Directory.CreateDirectory(_persistentDataPath ??= System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ActionGame")).FullName;
            set { _persistentDataPath = value; PlayerPrefs.Unload(); }
        }

        public static bool isQuitting { get; internal set; }

        /// <summary>Sends OnApplicationQuit to every live script; the host stops after the frame.</summary>
        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            foreach (GameObject go in EngineLoop.LiveObjects())
                foreach (Component c in go._components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed) EngineLoop.Call(mb, "OnApplicationQuit");
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error with a text prefix instead of Unity's console and log, and
        /// there are no overloads that take a context object.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal bool _done;
        internal int _resumeFrame;
        internal float _resumeTime = float.MinValue;
    }

    public static class EngineLoop
    {
        private static readonly List<GameObject> _live = new List<GameObject>();
        private static readonly HashSet<GameObject> _liveSet = new HashSet<GameObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> _destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<string, int> _buildIndices = new Dictionary<string, int>();
        private static string _pendingScene;

        internal static bool BuildingTemplate;
        internal static bool BuildingClone;
        internal static Scene ActiveScene;

        /// <summary>Fixed frame length the host steps with.</summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>Unity logs a script's exception and goes on; tests ask for it to be thrown instead.</summary>
        public static bool RethrowExceptions { get; set; }

        internal static IEnumerable<GameObject> LiveObjects() => _live.ToArray().Where(g => !g._destroyed);
        internal static void Register(GameObject go) { if (_liveSet.Add(go)) _live.Add(go); }
        internal static bool IsRegistered(GameObject go) => _liveSet.Contains(go);

        /// <summary>Live root objects in creation order, for hosts that draw the hierarchy.</summary>
        public static GameObject[] Roots() => LiveObjects().Where(g => g.transform.parent == null).ToArray();

        // ---------- Lifecycle ----------

        private static MethodInfo Find(Type type, string method)
        {
            if (_methods.TryGetValue((type, method), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == method && m.GetParameters().Length <= 1 && !m.IsAbstract);
                if (found != null) break;
            }
            return _methods[(type, method)] = found;
        }

        internal static void Call(Behaviour b, string method, object arg = null)
        {
            MethodInfo m = Find(b.GetType(), method);
            if (m == null) return;
            try
            {
                m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                if (RethrowExceptions) ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                Debug.LogException(e.InnerException);
            }
        }

        internal static void AwakeEnable(Behaviour b)
        {
            if (b._destroyed) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b._onEnabled && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                b._onEnabled = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b._onEnabled) return;
            b._onEnabled = false;
            Call(b, "OnDisable");
        }

        private static List<GameObject> Hierarchy(GameObject root, bool activeOnly)
        {
            var list = new List<GameObject>();
            void Walk(GameObject go)
            {
                list.Add(go);
                foreach (Transform child in go.transform._children)
                    if (!activeOnly || child.gameObject.activeSelf) Walk(child.gameObject);
            }
            Walk(root);
            return list;
        }

        internal static void RunAwakeEnable(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root, true))
                foreach (Component c in go._components.ToArray())
                    if (c is Behaviour b && go.activeInHierarchy) AwakeEnable(b);
        }

        internal static void RunDisable(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root, true))
                foreach (Component c in go._components.ToArray())
                    if (c is Behaviour b)
                    {
                        if (b is MonoBehaviour mb) StopCoroutines(mb);
                        Disable(b);
                    }
        }

        // ---------- Coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // The owner's object is not checked for being active. Unity refuses to start a
            // coroutine on an inactive object and logs an error, while here the routine runs to
            // its first yield and RunCoroutines stops it on the next frame.
            var co = new Coroutine { _owner = owner, _routine = routine };
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co._done = true;
            _coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in _coroutines.Where(c => c._owner == (object)owner).ToArray()) StopCoroutine(co);
        }

        /// <summary>Runs to the next yield: WaitForSeconds waits in game time, anything else a frame.</summary>
        private static void Advance(Coroutine co)
        {
            co._resumeFrame = Time.frameCount + 1;
            co._resumeTime = float.MinValue;
            bool more;
            try
            {
                more = co._routine.MoveNext();
            }
            catch (Exception e) when (!RethrowExceptions)
            {
                Debug.LogException(e);
                more = false;
            }
            // Yielding a Coroutine, an IEnumerator or an AsyncOperation resumes after one frame
            // here, whereas Unity waits until the nested routine or the load has finished.
            if (!more) StopCoroutine(co);
            else if (co._routine.Current is WaitForSeconds wait) co._resumeTime = Time.time + wait._seconds;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co._done) continue;
                if (!co._owner || !co._owner.gameObject.activeInHierarchy) { StopCoroutine(co); continue; }
                if (Time.frameCount < co._resumeFrame || Time.time < co._resumeTime) continue;
                Advance(co);
            }
        }

        // ---------- Destroy ----------

        internal static void ScheduleDestroy(Object obj, float delay) => _destroys.Add((obj, Time.time + delay));

        private static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                if (!go.IsLive) { go._destroyed = true; return; }
                List<GameObject> all = Hierarchy(go, false);
                foreach (GameObject g in all)
                    if (g.activeInHierarchy)
                        foreach (Component c in g._components.ToArray())
                            if (c is Behaviour b)
                            {
                                if (b is MonoBehaviour mb) StopCoroutines(mb);
                                Disable(b);
                            }
                foreach (GameObject g in all)
                    foreach (Component c in g._components.ToArray())
                        if (c is Behaviour b && b._awoken) Call(b, "OnDestroy");
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components) c._destroyed = true;
                    g._destroyed = true;
                    _liveSet.Remove(g);
                    _live.Remove(g);
                }
                go._transform.DetachFromParent();
            }
            else if (obj is Component comp)
            {
                // Destroying a Transform is ignored without a message, where Unity logs an error.
                if (comp is Transform) return;
                if (comp is Behaviour b && comp.gameObject.IsLive)
                {
                    if (b is MonoBehaviour mb) StopCoroutines(mb);
                    Disable(b);
                    if (b._awoken) Call(b, "OnDestroy");
                }
                comp._destroyed = true;
                comp.gameObject._components.Remove(comp);
            }
            else obj._destroyed = true;
        }

        private static void RunDestroys()
        {
            foreach (var entry in _destroys.ToArray())
            {
                if (entry.time > Time.time) continue;
                _destroys.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        // ---------- Scenes ----------

        internal static Scene SceneFor(string name)
        {
            // A build index is the order in which a scene name is first seen, and any name loads.
            // Unity takes indices from the Build Settings list and fails to load a scene that is
            // not in it.
            if (!_buildIndices.TryGetValue(name, out int index)) _buildIndices[name] = index = _buildIndices.Count;
            return new Scene(name, index);
        }

        internal static string SceneName(int buildIndex) => _buildIndices.FirstOrDefault(p => p.Value == buildIndex).Key;

        internal static void RequestScene(string name) => _pendingScene = name;

        private static void LoadPendingScene()
        {
            if (_pendingScene == null) return;
            string name = _pendingScene;
            _pendingScene = null;
            // Loading a scene only destroys the roots not marked to survive and then raises
            // sceneLoaded. Unlike Unity, nothing here creates the new scene's objects.
            foreach (GameObject root in Roots())
                if (!root._dontDestroy) DestroyNow(root);
            _destroys.RemoveAll(d => d.obj._destroyed);
            ActiveScene = SceneFor(name);
            SceneManager.RaiseSceneLoaded(ActiveScene);
        }

        // ---------- The host's part ----------

        /// <summary>
        /// Runs the game's BeforeSceneLoad methods, loads the first scene, then the AfterSceneLoad methods.
        /// </summary>
        public static void Boot(Assembly game, string firstScene)
        {
            var methods = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(p => p.attr != null).ToList();
            ActiveScene = SceneFor(firstScene);
            // Only BeforeSceneLoad and AfterSceneLoad methods run, so Unity's other load types,
            // such as AfterAssembliesLoaded and SubsystemRegistration, are never invoked.
            foreach (var p in methods.Where(p => p.attr.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) p.m.Invoke(null, null);
            SceneManager.RaiseSceneLoaded(ActiveScene);
            foreach (var p in methods.Where(p => p.attr.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) p.m.Invoke(null, null);
        }

        /// <summary>One frame, in Unity's order.</summary>
        public static void Frame(float dt = FrameTime)
        {
            Time.frameCount++;
            Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;
            InputSystem.InputSystem.ProcessEvents();
            Physics.ClearCache();

            Behaviour[] behaviours = LiveObjects().SelectMany(g => g._components.OfType<Behaviour>()).ToArray();
            // There is no FixedUpdate step, although Unity calls FixedUpdate on a fixed timestep
            // before Update.
            foreach (Behaviour b in behaviours)
                if (!b._started && b.isActiveAndEnabled)
                {
                    b._started = true;
                    Call(b, "Start");
                }
            foreach (Behaviour b in behaviours)
                if (b.isActiveAndEnabled && b._started) Call(b, "Update");
            RunCoroutines();
            foreach (Behaviour b in behaviours)
                if (b.isActiveAndEnabled && b._started) Call(b, "LateUpdate");
            DG.Tweening.DOTween.ManualUpdate(Time.deltaTime, dt);
            Physics.RunTriggers();
            RunDestroys();
            LoadPendingScene();
            InputSystem.InputSystem.EndFrame();
        }

        /// <summary>Runs frames until the given seconds of unscaled time have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Destroys every object and clears every service, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject root in Roots()) DestroyNow(root);
            _live.Clear();
            _liveSet.Clear();
            _coroutines.Clear();
            _destroys.Clear();
            _buildIndices.Clear();
            _pendingScene = null;
            Time.timeScale = 1f;
            Time.time = Time.unscaledTime = Time.deltaTime = 0f;
            Time.frameCount = 0;
            Application.isQuitting = false;
            Cursor.lockState = CursorLockMode.None;
            SceneManager.ClearListeners();
            PlayerPrefs.Unload();
            Physics.ClearCache();
            DG.Tweening.DOTween.KillAll();
            InputSystem.InputSystem.Reset();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; }
        public int buildIndex { get; }
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public class AsyncOperation : YieldInstruction { }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => EngineLoop.ActiveScene;

        /// <summary>The load happens at the end of the frame, as in Unity.</summary>
        public static void LoadScene(string sceneName) => EngineLoop.RequestScene(sceneName);

        public static void LoadScene(int sceneBuildIndex)
        {
            string name = EngineLoop.SceneName(sceneBuildIndex);
            if (name == null) Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded.");
            else EngineLoop.RequestScene(name);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            EngineLoop.RequestScene(sceneName);
            // The returned operation has no isDone, progress or allowSceneActivation. The load
            // happens at the end of the frame, as with LoadScene, where Unity loads in the
            // background over several frames.
            return new AsyncOperation();
        }

        /// <summary>
        /// Listeners always receive Single, since no overload here loads additively.
        /// </summary>
        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void ClearListeners() => sceneLoaded = null;
    }
}
