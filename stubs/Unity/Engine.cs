// Stand-in for Unity's player loop and the engine services around it (Time, Debug, Application,
// SceneManager, coroutines and yield instructions). Time is simulated: every frame advances the
// clocks by Engine.FrameStep, so a run is repeatable. The order inside a frame follows Unity:
// physics and its callbacks, Start, Update, coroutines, LateUpdate, end of frame, destroys, then
// a pending scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FrameStep = 1f / 60f;
        /// <summary>Exceptions the scripts threw and the engine logged, as Unity does.</summary>
        public static int ExceptionCount;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> toDestroy = new List<(Object, float)>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> lifeCycle = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        static bool deferAwake;
        internal static bool buildingPrefabs;
        internal static Scene activeScene = new Scene("", false);
        internal static readonly Scene DontDestroyScene = new Scene("DontDestroyOnLoad", false);
        internal static readonly Scene PrefabScene = new Scene("Prefabs", true);
        internal static Scene ActiveSceneForNewObjects => buildingPrefabs ? PrefabScene : activeScene;

        internal static void Register(GameObject g) => objects.Add(g);
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed);
        internal static IEnumerable<GameObject> Roots(Scene s) =>
            objects.Where(g => !g.destroyed && g.ownerScene == s && g.transform.parent == null);

        /// <summary>Objects made inside this call are prefab assets: never awake, never found.</summary>
        public static T BuildPrefab<T>(Func<T> build)
        {
            bool was = buildingPrefabs;
            buildingPrefabs = true;
            try { return build(); } finally { buildingPrefabs = was; }
        }

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Loads a scene now (the start of the program); scripts load at the end of a frame.</summary>
        public static void LoadScene(string name)
        {
            if (!sceneBuilders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject root in Roots(activeScene).ToList()) DestroyNow(root);
            activeScene = new Scene(name, false);
            Time.timeSinceLevelLoad = 0;
            deferAwake = true;
            try { build(); } finally { deferAwake = false; }
            foreach (GameObject root in Roots(activeScene).ToList()) Activated(root);
            SceneManager.RaiseSceneLoaded(activeScene);
        }

        internal static void RequestScene(string name) => pendingScene = name;

        /// <summary>Forgets every object, scene and coroutine (a fresh start of the program).</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) g.destroyed = true;
            objects.Clear(); coroutines.Clear(); toDestroy.Clear(); toStart.Clear();
            sceneBuilders.Clear();
            pendingScene = null;
            activeScene = new Scene("", false);
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            PlayerPrefs.Reload();
            Application.quitRequested = false;
            SceneManager.ClearHandlers();
            ExceptionCount = 0;
        }

        public static void Frame()
        {
            Time.Advance(FrameStep);
            Input.NewFrame();
            // One physics step per frame, over that frame's deltaTime; Unity steps physics at its
            // fixed timestep instead, which can mean several steps or none in one frame.
            Physics.Step(Time.deltaTime);
            XR.Interaction.Toolkit.Interactors.XRBaseInteractor.StepAll();
            // Scripts made by another's Start start in the same frame, before any Update.
            while (toStart.Count > 0)
            {
                MonoBehaviour mb = toStart[0];
                toStart.RemoveAt(0);
                if (mb.destroyed || mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                mb.started = true;
                CallMessage(mb, "Start");
            }
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started) CallMessage(mb, "Update");
            StepCoroutines(false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started) CallMessage(mb, "LateUpdate");
            StepCoroutines(true);
            foreach (var d in toDestroy.Where(d => d.time <= Time.time).ToList())
            {
                toDestroy.Remove(d);
                DestroyNow(d.obj);
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameStep);
            for (int i = 0; i < frames && !Application.quitRequested; i++) Frame();
        }

        /// <summary>
        /// Ends the run as Unity does when the player quits: OnApplicationQuit on every script. A quit
        /// cancelled there (CancelQuit) keeps the player running, unless Quit asks again, which calls
        /// them all again; a player still asking after ten rounds never quits.
        /// </summary>
        public static void Quit()
        {
            for (int round = 0; round < 10; round++)
            {
                Application.quitRequested = true;
                Application.quitCancelled = false;
                foreach (MonoBehaviour mb in Behaviours()) CallMessage(mb, "OnApplicationQuit");
                PlayerPrefs.Save();
                if (!Application.quitCancelled || !Application.quitRequested) return;
            }
            Application.quitRequested = false;
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            objects.ToList().Where(g => !g.destroyed && !g.IsPrefab && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>().ToList())
                .Where(mb => !mb.destroyed && mb.enabled);

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            ExceptionCount++;
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        // ---- life cycle ----

        internal static void Activated(GameObject g)
        {
            if (deferAwake || g.IsPrefab) return;
            foreach (GameObject o in g.SelfAndDescendants(false).ToList())
                foreach (Component c in o.components.ToList()) Awaken(c);
        }

        internal static void Awaken(Component c)
        {
            if (deferAwake || c.gameObject.IsPrefab) return;
            if (c is MonoBehaviour mb && !mb.destroyed)
            {
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    CallMessage(mb, "Awake");
                }
                if (mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    CallMessage(mb, "OnEnable");
                    if (!mb.started && !toStart.Contains(mb)) toStart.Add(mb);
                }
            }
        }

        internal static void Deactivated(GameObject g)
        {
            foreach (GameObject o in g.SelfAndDescendants(true).ToList())
                foreach (MonoBehaviour mb in o.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.awoken && mb.enabled) CallMessage(mb, "OnDisable");
                    StopAllCoroutines(mb);
                }
        }

        internal static void ScheduleDestroy(Object obj, float time) => toDestroy.Add((obj, time));

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                List<GameObject> all = g.SelfAndDescendants(true).ToList();
                foreach (GameObject o in Enumerable.Reverse(all))
                {
                    foreach (MonoBehaviour mb in o.components.OfType<MonoBehaviour>().ToList())
                    {
                        if (mb.awoken && mb.enabled && o.activeInHierarchy) CallMessage(mb, "OnDisable");
                        if (mb.awoken) CallMessage(mb, "OnDestroy");
                        StopAllCoroutines(mb);
                    }
                    foreach (Component c in o.components) c.destroyed = true;
                }
                g.transform.parentT?.children.Remove(g.transform);
                foreach (GameObject o in all) o.destroyed = true;
                objects.RemoveAll(o => o.destroyed);
            }
            else if (obj is Component c)
            {
                // Destroying a single script calls only OnDestroy here; Unity calls OnDisable
                // first when the script was enabled on an active object.
                if (c is MonoBehaviour mb && mb.awoken) { CallMessage(mb, "OnDestroy"); StopAllCoroutines(mb); }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // ---- messages ----

        internal static MethodInfo FindMessage(Type type, string name, object arg, bool hasArg)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) return m;
                    if (ps.Length == 1 && hasArg && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
                        return m;
                }
            }
            return null;
        }

        internal static void CallMessage(MonoBehaviour mb, string name)
        {
            var key = (mb.GetType(), name);
            if (!lifeCycle.TryGetValue(key, out MethodInfo m))
                lifeCycle[key] = m = FindMessage(mb.GetType(), name, null, false);
            if (m != null) Invoke(mb, m, null);
        }

        internal static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(mb, args);
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (Exception e) { LogException(e); }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.Where(c => c.routine == routine).ToList()) StopCoroutine(c);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner).ToList()) StopCoroutine(c);
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { StopCoroutine(c); continue; }
                if (endOfFrame != c.waiting is WaitForEndOfFrame) continue;
                // A routine that already ran this frame waits for the next one, but end of frame.
                if (!endOfFrame && c.startFrame == Time.frameCount) continue;
                if (Ready(c.waiting)) Advance(c);
            }
        }

        static bool Ready(object w)
        {
            switch (w)
            {
                case null: return true;
                case WaitForSeconds s: return Time.time >= s.until;
                case WaitForEndOfFrame _: return true;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }

        static void Advance(Coroutine c)
        {
            c.startFrame = Time.frameCount;
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    coroutines.Remove(c);
                    return;
                }
                object w = c.routine.Current;
                if (w is WaitForSeconds s) s.until = Time.time + s.seconds;
                if (w is IEnumerator nested && !(w is CustomYieldInstruction)) w = StartCoroutine(c.owner, nested);
                c.waiting = w;
            }
            catch (Exception e)
            {
                c.done = true;
                coroutines.Remove(c);
                LogException(e);
            }
        }

        // ---- Instantiate ----

        internal static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Transform) return;
            // Every instance field is copied, private and non-serialized ones and delegates too,
            // where Unity's Instantiate copies only serialized fields and leaves the rest at the
            // values a new instance gets.
            for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name.Contains("k__BackingField") && f.DeclaringType == typeof(Component)) continue;
                    if (f.FieldType == typeof(bool) && (f.Name == "awoken" || f.Name == "started") && f.DeclaringType == typeof(MonoBehaviour)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object) return v;
            if (depth > 4) return v;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object o in list) nl.Add(CopyValue(o, map, depth + 1));
                return nl;
            }
            Type vt = v.GetType();
            if (vt.IsSerializable || vt.Namespace != null && vt.Namespace.StartsWith("UnityEngine"))
            {
                object copy = Activator.CreateInstance(vt, true);
                map[v] = copy;
                for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, f.FieldType.IsSubclassOf(typeof(Delegate)) ? null : CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object waiting;
        internal bool done;
        internal int startFrame;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            deltaTime = step * timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            time = 0; deltaTime = 0; timeSinceLevelLoad = 0;
            timeScale = 1; frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception e) => Engine.LogException(e);

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
        }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi, Unknown
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at LinuxPlayer whatever the machine; Unity reports the platform the player was
        /// built for.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        /// <summary>The system language: the LANG environment variable's language, as Unity reads it.</summary>
        public static SystemLanguage systemLanguage = FromLang(Environment.GetEnvironmentVariable("LANG"));
        public static int targetFrameRate = -1;
        /// <summary>
        /// Taken from UNITY_PERSISTENT_DATA_PATH, else a fixed Solitaire folder; Unity builds the
        /// path from the company and product names and reads no such variable.
        /// </summary>
        public static string persistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Solitaire");
        public static string dataPath => System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string loadedLevelName => SceneManager.GetActiveScene().name;
        internal static bool quitRequested, quitCancelled;
        public static bool isQuitting => quitRequested;

        public static void LoadLevel(string name) => SceneManager.LoadScene(name);
        /// <summary>
        /// Only logs the address; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        /// <summary>
        /// Only sets the flag that stops Engine.Run; OnApplicationQuit is called only by
        /// Engine.Quit, while Unity's Quit calls it itself on the way out.
        /// </summary>
        public static void Quit() => quitRequested = true;
        public static void CancelQuit() { quitRequested = false; quitCancelled = true; }

        static SystemLanguage FromLang(string lang)
        {
            string code = (lang ?? "en").Split('_', '.', '-')[0].ToLowerInvariant();
            switch (code)
            {
                case "fr": return SystemLanguage.French;
                case "de": return SystemLanguage.German;
                case "it": return SystemLanguage.Italian;
                case "pt": return SystemLanguage.Portuguese;
                case "es": return SystemLanguage.Spanish;
                case "ru": return SystemLanguage.Russian;
                case "ja": return SystemLanguage.Japanese;
                case "zh": return SystemLanguage.Chinese;
                case "ko": return SystemLanguage.Korean;
                case "ar": return SystemLanguage.Arabic;
                case "hi": return SystemLanguage.Hindi;
                // Every other code, and an unset LANG, gives English, where Unity also recognises
                // languages such as Dutch or Polish.
                default: return SystemLanguage.English;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(string name, bool prefabs) { data = new SceneData { name = name, prefabs = prefabs }; }
        public string name => data?.name ?? "";
        internal bool IsPrefabScene => data != null && data.prefabs;
        public GameObject[] GetRootGameObjects() => Engine.Roots(this).ToArray();
        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.data, b.data);
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;

        sealed class SceneData { public string name; public bool prefabs; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => Engine.activeScene;
        public static void LoadScene(string name) => Engine.RequestScene(name);
        internal static void RaiseSceneLoaded(Scene s)
        {
            try { sceneLoaded?.Invoke(s, LoadSceneMode.Single); } catch (Exception e) { Engine.LogException(e); }
        }
        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
