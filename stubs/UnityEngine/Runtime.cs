// Stand-in for Unity's runtime services: Time (deterministic, 1/60 s frames), Input (typed keys/axes),
// PlayerPrefs (in memory, optionally loaded from/saved to a file), Application, Screen,
// QualitySettings, SystemLanguage and WWW (a real HTTP GET).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        static float timeScaleValue = 1f;
        static float frameTime, frameDelta;
        internal static bool inFixedStep;
        internal static float fixedTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float time => inFixedStep ? fixedTime : frameTime;
        public static float realtimeSinceStartup { get; private set; }

        public static float timeScale
        {
            get => timeScaleValue;
            set => timeScaleValue = Math.Max(0f, value);
        }

        internal static void BeginFrame()
        {
            // Each frame advances by the fixed Engine.FrameTime rather than by measured wall time
            // as in Unity, so time, deltaTime and realtimeSinceStartup are deterministic.
            frameDelta = Engine.FrameTime * timeScaleValue;
            frameTime += frameDelta;
            realtimeSinceStartup += Engine.FrameTime;
        }

        internal static void ResetClock()
        {
            timeScaleValue = 1f;
            frameTime = frameDelta = fixedTime = 0f;
            realtimeSinceStartup = 0f;
            inFixedStep = false;
        }
    }

    public enum KeyCode { None, A, D, Escape }

    // Key presses last one frame; axes hold until changed.
    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        // Host: the key goes down during the next frame.
        public static void PressKey(KeyCode key) => pressed.Add(key);

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame() => down.Clear();

        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
            axes.Clear();
        }
    }

    // In memory; loaded from and saved to filePath when the host names one.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static string filePath;

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key) => values.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetString(string key, string value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);

        public static IEnumerable<string> Keys() => values.Keys;

        public static string Show(string key) =>
            values.TryGetValue(key, out object v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : "(none)";

        /// <summary>
        /// Without a filePath nothing persists, unlike Unity, whose Save writes prefs to the
        /// platform's storage.
        /// </summary>
        public static void Save()
        {
            if (string.IsNullOrEmpty(filePath)) return;
            var lines = new List<string>();
            foreach (var kv in values)
            {
                string type = kv.Value is int ? "int" : "string";
                lines.Add(type + "\t" + kv.Key + "\t" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
            }
            File.WriteAllLines(filePath, lines);
        }

        public static void Load(string path)
        {
            filePath = path;
            values.Clear();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                if (parts[0] == "int") values[parts[1]] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                else values[parts[1]] = parts[2];
            }
        }

        internal static void Reset()
        {
            values.Clear();
            filePath = null;
        }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>
        /// Always English, unlike Unity, which reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        // Set by Quit(); the host ends after the current command.
        public static bool quitRequested { get; private set; }

        /// <summary>
        /// Only sets the flag and logs, unlike a Unity player, which closes.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
            Debug.Log("Application.Quit");
        }

        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        internal static void Reset() => quitRequested = false;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920, unlike Unity, which reports the actual screen size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class QualitySettings
    {
        static int level = 2;

        /// <summary>
        /// applyExpensiveChanges is ignored; only the index is stored.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;

        public static int GetQualityLevel() => level;
    }

    // A real HTTP GET (HttpClient, so the usual proxy variables apply); offline it ends with error set.
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { Proxy = new EnvironmentProxy() }) { Timeout = TimeSpan.FromSeconds(10) };

        // http_proxy is read at every request (.NET's default reads it once per process), so each
        // session of a test process, and a test's local responder, gets its own.
        class EnvironmentProxy : IWebProxy
        {
            public ICredentials Credentials { get; set; }

            static Uri Current()
            {
                string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
                return string.IsNullOrEmpty(proxy) ? null : new Uri(proxy);
            }

            public Uri GetProxy(Uri destination) => Current();

            public bool IsBypassed(Uri host) => Current() == null;
        }
        readonly Task<string> request;

        public string url { get; }
        public string error { get; private set; }
        public string text { get; private set; } = "";
        public bool isDone => request.IsCompleted;

        public WWW(string url)
        {
            this.url = url;
            request = Get(url);
        }

        static async Task<string> Get(string url)
        {
            using (HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode) throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        // Unity frees the native request here; the stand-in's response is released when the request ends.
        public void Dispose()
        {
        }

        // A coroutine that yields this resumes once the request has ended.
        internal void WaitUntilDone()
        {
            try
            {
                text = request.GetAwaiter().GetResult();
                error = null;
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
        }
    }
}
