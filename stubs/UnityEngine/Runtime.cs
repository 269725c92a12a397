// Stand-in for Unity's runtime services (UnityEngine.CoreModule, InputLegacyModule): time, screen,
// keyboard input, cursor, the log and PlayerPrefs (kept in a file in the working folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Frozen for the whole frame here; in Unity it keeps advancing during a frame, while
        /// unscaledTime is the frame's start.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> DownThisFrame = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => DownThisFrame.Contains(key);
        public static Vector3 mousePosition => new Vector3(EngineDriver.MousePosition.x, Screen.height - EngineDriver.MousePosition.y, 0);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => EngineDriver.Write(LogType.Log, message?.ToString());
        public static void LogWarning(object message) => EngineDriver.Write(LogType.Warning, message?.ToString());
        public static void LogError(object message) => EngineDriver.Write(LogType.Error, message?.ToString());
        public static void LogException(Exception ex) => EngineDriver.Write(LogType.Exception, ex?.ToString());
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _loadedFrom;

        private static Dictionary<string, string> Values
        {
            get
            {
                var path = EngineDriver.PlayerPrefsPath;
                // Changing EngineDriver.PlayerPrefsPath drops unsaved values and reloads from the
                // new file.
                if (_values != null && _loadedFrom == path) return _values;
                _values = new Dictionary<string, string>();
                _loadedFrom = path;
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0) _values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
                    }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        /// <summary>
        /// Changes reach the file only through this call; Unity also writes them out when the
        /// application quits.
        /// </summary>
        public static void Save() =>
            File.WriteAllLines(EngineDriver.PlayerPrefsPath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
    }
}
