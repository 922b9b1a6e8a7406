// Stand-in for Unity's player services: Debug, Application, PlayerPrefs (persisted to a file), Input, Screen, SystemInfo,
// scene management, UnityEvents and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored in this stub, while Unity uses it to select the object in
        /// the editor when the message is clicked.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e, e.StackTrace);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        private static void Write(LogType type, object message, string stack = "")
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            // Listeners get an empty stack trace for everything but LogException here, while Unity
            // normally passes one with each message.
            Application.RaiseLog(text, stack ?? "", type);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action<string> deepLinkActivated;

        public static string persistentDataPath { get; set; }
        public static string dataPath => Engine.DataRoot;
        public static RuntimePlatform platform { get; set; }
        public static string version { get; set; } = "1.0";
        public static string absoluteURL { get; set; } = "";
        public static bool isMobilePlatform => platform is RuntimePlatform.Android or RuntimePlatform.IPhonePlayer;
        public static int targetFrameRate { get; set; } = -1;

        static Application() => ResetState();

        internal static void ResetState()
        {
            persistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") is { Length: > 0 } p
                ? p : Path.Combine(Path.GetTempPath(), "lormelin-data");
            platform = Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform rp) ? rp : RuntimePlatform.LinuxPlayer;
            absoluteURL = "";
            logMessageReceived = null;
            deepLinkActivated = null;
        }

        internal static void RaiseLog(string text, string stack, LogType type) => logMessageReceived?.Invoke(text, stack, type);
        internal static void RaiseDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }

        public static void OpenURL(string url)
        {
            // Nothing is opened in this stub: the link is only printed and recorded, whereas Unity
            // hands it to the system.
            Console.WriteLine("Application.OpenURL: " + url);
            Engine.OpenedUrls.Add(url);
        }

        public static void Quit()
        {
            // Only a flag is set here, where Unity closes the player.
            Console.WriteLine("Application.Quit");
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// Always true in this stub, whereas Unity reports whether the user granted access.
        /// </summary>
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            // Completes at once without asking anyone, unlike Unity, which prompts the user.
            op.Complete();
            return op;
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> _values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values != null) return _values;
                // Values live in a JSON file under persistentDataPath, loaded on first use, not in
                // the platform store Unity uses; changes reach the file only on Save.
                _values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, JsonElement>();
                return _values;
            }
        }

        internal static void Reload() => _values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        public static void SetString(string key, string value) => Values[key] = JsonSerializer.SerializeToElement(value ?? "");
        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static void SetFloat(string key, float value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int fingerId { get; set; }
    }

    /// <summary>Keys, typed text and touches: the host sets them before a frame; a key press and typed text last one frame.</summary>
    public static class Input
    {
        public static HashSet<KeyCode> KeysHeld { get; } = new();
        public static HashSet<KeyCode> KeysPressed { get; } = new();
        public static List<Touch> Touches { get; } = new();
        public static string inputString { get; set; } = "";
        public static Vector3 mousePosition { get; set; }

        /// <summary>Host helper: the keys go down for the next frame (held ones stay held until released).</summary>
        public static void Press(params KeyCode[] keys) { foreach (var k in keys) KeysPressed.Add(k); }

        public static bool GetKeyDown(KeyCode key) => KeysPressed.Contains(key);
        public static bool GetKey(KeyCode key) => KeysHeld.Contains(key) || KeysPressed.Contains(key);
        /// <summary>
        /// Always false in this stub, as are both mouse button queries, whereas Unity reports real
        /// releases and mouse buttons.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool anyKeyDown => KeysPressed.Count > 0 || inputString.Length > 0;
        public static bool anyKey => anyKeyDown || KeysHeld.Count > 0;
        public static int touchCount => Touches.Count;
        public static Touch GetTouch(int index) => Touches[index];
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButton(int button) => false;

        /// <summary>
        /// Touches are cleared after every frame here, so a held finger must be set again each
        /// frame, whereas Unity keeps a touch until it ends.
        /// </summary>
        internal static void EndFrame() { KeysPressed.Clear(); inputString = ""; Touches.Clear(); }
        internal static void Clear() { EndFrame(); KeysHeld.Clear(); }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        /// <summary>
        /// Defaults to the machine name, where Unity computes its own device identifier.
        /// </summary>
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName;
        public static DeviceType deviceType => Application.isMobilePlatform ? DeviceType.Handheld : DeviceType.Desktop;
    }

    // Inspector attributes: no behaviour but SerializeField, which Instantiate and JsonUtility read.
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    /// <summary>
    /// The type is discarded, so AddComponent here never adds the required component, unlike Unity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public readonly struct Scene
    {
        public Scene(string name) => this.name = name;
        public string name { get; }
        public int buildIndex => Engine.Scenes.IndexOf(name);
        public bool isLoaded => name == Engine.ActiveScene;
        public bool IsValid() => name != null;
        public string path => $"Assets/Scenes/{name}.unity";
        public GameObject[] GetRootGameObjects() { var n = name; return Engine.Roots.Where(r => r.Scene == n).ToArray(); }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings => Engine.Scenes.Count;
        public static Scene GetActiveScene() => new(Engine.ActiveScene);

        /// <summary>Ends the current scene at the end of the frame and loads the named one.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.Scenes.Contains(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            // The mode is ignored: Additive also replaces the current scene here, unlike Unity,
            // which keeps loaded scenes.
            Engine.RequestScene(sceneName);
        }
        public static void LoadScene(int buildIndex) => LoadScene(Engine.Scenes[buildIndex]);

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void ClearHandlers() => sceneLoaded = null;
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < Engine.Scenes.Count ? $"Assets/Scenes/{Engine.Scenes[buildIndex]}.unity" : "";
        public static int GetBuildIndexByScenePath(string scenePath) => Engine.Scenes.IndexOf(Path.GetFileNameWithoutExtension(scenePath));
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> Listeners = new();
        public void RemoveAllListeners() => Listeners.Clear();
        /// <summary>
        /// Always 0 in this stub, which has no inspector-set listeners, whereas Unity counts them.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        internal int ListenerCount => Listeners.Count;
        protected void Call(params object[] args)
        {
            foreach (var l in Listeners.ToArray()) Engine.Guard(() => l.DynamicInvoke(args));
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);
        public void Invoke() => Call();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);
        public void Invoke(T0 arg0) => Call(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Call(arg0, arg1);
    }
}
