// Stand-in for the Unity engine: Application, Time, Debug, PlayerPrefs, Resources, TextAsset, WWW, Screen, SystemInfo,
// QualitySettings and their enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Application
    {
        internal static string _loadedLevelName = "";
        internal static int _loadedLevel;
        /// <summary>
        /// The program's own folder, not the separate data folder that a Unity player build keeps
        /// beside its executable.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string persistentDataPath { get { return EngineHost.persistentDataPath; } }
        public static NetworkReachability internetReachability { get { return EngineHost.internetReachability; } }
        public static int loadedLevel { get { return _loadedLevel; } }
        public static string loadedLevelName { get { return _loadedLevelName; } }
        public static RuntimePlatform platform
        {
            get
            {
                return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
                    : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }
        /// <summary>
        /// Always English, where Unity reports the language of the operating system.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        /// <summary>
        /// Only stored: a frame runs only when the host calls EngineHost.RunFrame, so no rate is
        /// enforced, unlike Unity, which caps the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// An index outside levelNames queues a level named by the number itself, where Unity logs
        /// an error and loads nothing.
        /// </summary>
        public static void LoadLevel(int index) { LoadLevel(index >= 0 && index < EngineHost.levelNames.Count ? EngineHost.levelNames[index] : index.ToString()); }
        public static void LoadLevel(string name) { EngineHost.LoadLevel(name, false); }
        public static void LoadLevelAdditive(string name) { EngineHost.LoadLevel(name, true); }
        /// <summary>
        /// Only logs the address, where Unity hands it to the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        /// <summary>
        /// Saves the preferences and sets a flag for the host; the program keeps running, where
        /// Unity shuts the player down.
        /// </summary>
        public static void Quit() { PlayerPrefs.Save(); EngineHost.quitRequested = true; }
    }

    public static class Time
    {
        internal static float _time, _deltaTime, _realtime, _levelLoadTime, _timeScale = 1;
        internal static int _frameCount;
        public static float time { get { return _time; } }
        /// <summary>
        /// EngineHost.frameTime times timeScale on every frame, not the measured length of the
        /// frame as in Unity.
        /// </summary>
        public static float deltaTime { get { return _deltaTime; } }
        public static int frameCount { get { return _frameCount; } }
        public static float timeScale { get { return _timeScale; } set { _timeScale = value; } }
        public static float timeSinceLevelLoad { get { return _time - _levelLoadTime; } }
        /// <summary>
        /// Advances by EngineHost.frameTime for each frame run, not with the wall clock that Unity
        /// reads.
        /// </summary>
        public static float realtimeSinceStartup { get { return _realtime; } }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return EngineHost.debugBuild; } }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
        static void Write(string kind, object message) { Console.WriteLine(kind + (message == null ? "Null" : message.ToString())); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    // Kept in memory, read from and written to <persistentDataPath>/PlayerPrefs.txt (on Save and Application.Quit).
    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> _prefs;
        static string _loadedFrom;
        static string FilePath { get { return Path.Combine(EngineHost.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, object> Prefs
        {
            get
            {
                if (_prefs != null && _loadedFrom == FilePath) return _prefs;
                _prefs = new Dictionary<string, object>();
                _loadedFrom = FilePath;
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = Decode(p[1]);
                        if (p[0] == "i") _prefs[key] = int.Parse(p[2], CultureInfo.InvariantCulture);
                        else if (p[0] == "f") _prefs[key] = float.Parse(p[2], CultureInfo.InvariantCulture);
                        else _prefs[key] = Decode(p[2]);
                    }
                return _prefs;
            }
        }
        static string Encode(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }
        static string Decode(string s) { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }
        public static void Save()
        {
            if (_prefs == null || _loadedFrom != FilePath) return;
            Directory.CreateDirectory(EngineHost.persistentDataPath);
            File.WriteAllLines(FilePath, _prefs.Select(p =>
                (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Encode(p.Key) + "\t" +
                (p.Value is string ? Encode((string)p.Value) : Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteAll() { Prefs.Clear(); }
        public static void SetInt(string key, int value) { Prefs[key] = value; }
        public static void SetFloat(string key, float value) { Prefs[key] = value; }
        public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0); }
        public static float GetFloat(string key, float defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
    }

    // Objects the host registered by path, else a TextAsset from the Resources folder beside the build
    // (file "X.bytes" or "X.xls" loads as "X"), else null.
    public static class Resources
    {
        internal static readonly Dictionary<string, TextAsset> _cache = new Dictionary<string, TextAsset>();
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o;
            if (EngineHost._resources.TryGetValue(path, out o) && !Object.IsNull(o) && systemTypeInstance.IsInstanceOfType(o)) return o;
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            TextAsset ta;
            if (!_cache.TryGetValue(path, out ta))
            {
                string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
                string found = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, file + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == file)
                    : null;
                ta = found == null ? null : new TextAsset(File.ReadAllBytes(found)) { _name = file };
                _cache[path] = ta;
            }
            return ta;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() { _bytes = new byte[0]; }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public byte[] bytes { get { return _bytes; } }
        public string text { get { return WWW.Decode(_bytes); } }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    // Fetches file:// and http(s):// addresses in the background; yield it in a coroutine or poll isDone. Only this
    // machine's addresses are reached here: any other host fails as an unreachable one does.
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task _task;
        byte[] _bytes;
        string _error;

        public WWW(string url)
        {
            this.url = url;
            _task = Task.Run(async () =>
            {
                try
                {
                    Uri uri;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) { _error = "<url> malformed"; return; }
                    if (uri.IsFile)
                    {
                        if (!File.Exists(uri.LocalPath)) { _error = "Couldn't open file " + uri.LocalPath; return; }
                        _bytes = File.ReadAllBytes(uri.LocalPath);
                        return;
                    }
                    if (!uri.IsLoopback) { _error = "Couldn't resolve host name " + uri.Host; return; }
                    using (var response = await _http.GetAsync(uri))
                    {
                        var body = await response.Content.ReadAsByteArrayAsync();
                        if (response.IsSuccessStatusCode) _bytes = body;
                        else _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e) { _error = e.InnerException != null ? e.InnerException.Message : e.Message; }
            });
            lock (EngineHost._downloads) EngineHost._downloads.Add(_task);
        }
        public string url { get; private set; }
        public bool isDone { get { return _task.IsCompleted; } }
        /// <summary>
        /// Only 0 or 1, where Unity reports the fraction downloaded so far.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
        public string error { get { return isDone ? _error : null; } }
        public byte[] bytes
        {
            get
            {
                if (!isDone) throw new UnityException("WWW is not ready downloading yet");
                return _bytes ?? new byte[0];
            }
        }
        public string text { get { return Decode(bytes); } }
        internal static string Decode(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
        /// <summary>
        /// Does nothing, so a running download is not stopped, unlike Unity, which aborts it.
        /// </summary>
        public void Dispose() { }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 whatever the display, where Unity reports the real window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        public static int processorCount { get { return Environment.ProcessorCount; } }
    }

    public static class QualitySettings
    {
        static int _level = 3;
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int vSyncCount { get; set; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = Mathf.Clamp(index, 0, names.Length - 1); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
        Thai, Turkish, Ukrainian, Vietnamese, Unknown
    }
}
