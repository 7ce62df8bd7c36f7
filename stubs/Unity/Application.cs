// Stand-in for Unity's application services: the browser (OpenURL) and clipboard keep the last value and log
// it, PlayerPrefs are a plain table, Time advances when the host runs a frame, and scenes are named.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        public static string version { get; set; } = "1.0";

        /// <summary>The last address opened, where the browser would have shown it.</summary>
        public static string LastOpenedUrl { get; private set; }

        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Console.WriteLine($"[browser] open {url}");
        }
    }

    public class GUIUtility
    {
        private static string _copied = "";

        public static string systemCopyBuffer
        {
            get => _copied;
            set
            {
                _copied = value ?? "";
                Console.WriteLine($"[clipboard] {_copied.Split('\n')[0]} ... ({_copied.Length} characters)");
            }
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> Ints = new();
        public static int GetInt(string key, int defaultValue) => Ints.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Ints[key] = value;
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        private static Scene _active = new("Main", 0);
        public static Scene GetActiveScene() => _active;
        internal static void SetActive(string name, int buildIndex) => _active = new Scene(name, buildIndex);
    }
}
