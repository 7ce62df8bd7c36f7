// Stand-in for MelonLoader: the melon types and their hooks, the log, the folders, and the loader itself,
// which the host (the example or a test) drives as the game process would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public abstract class MelonBase
    {
        public MelonInfoAttribute Info { get; internal set; }
    }

    public abstract class MelonMod : MelonBase
    {
        public static List<MelonMod> RegisteredMelons { get; } = new();

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnSceneWasUnloaded(int buildIndex, string sceneName) { }
        public virtual void OnDeinitializeMelon() { }
    }

    public abstract class MelonPlugin : MelonBase
    {
        public static List<MelonPlugin> RegisteredMelons { get; } = new();
    }

    public static class MelonLogger
    {
        public static void Msg(string message) => Write("", message);
        public static void Warning(string message) => Write("[WARNING] ", message);
        public static void Error(string message) => Write("[ERROR] ", message);

        private static readonly object Writing = new();

        // Mods log from their own threads too.
        private static void Write(string level, string message)
        {
            var line = $"[{DateTime.Now:HH:mm:ss.fff}] {level}{message}";
            lock (Writing)
            {
                Console.WriteLine(line);
                Directory.CreateDirectory(Utils.MelonEnvironment.MelonLoaderDirectory);
                File.AppendAllText(Path.Combine(Utils.MelonEnvironment.MelonLoaderDirectory, "Latest.log"), line + "\n");
            }
        }
    }

    /// <summary>
    /// The host's side of the loader: it starts a game process, finds a mod's MelonInfo and calls its
    /// hooks, runs frames and scene changes, and quits.
    /// </summary>
    public static class Loader
    {
        /// <summary>
        /// A new process: no objects, no mods, preferences read anew from the file. Time runs on, as the
        /// mod's statics stay in this process and remember frames.
        /// </summary>
        public static void Boot()
        {
            UnityEngine.Object.ForgetAll();
            MelonMod.RegisteredMelons.Clear();
            MelonPreferences.Load();
            Directory.CreateDirectory(Utils.MelonEnvironment.MelonLoaderDirectory);
            File.WriteAllText(Path.Combine(Utils.MelonEnvironment.MelonLoaderDirectory, "Latest.log"), "");
        }

        public static MelonMod Load(Assembly assembly)
        {
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>()
                ?? throw new InvalidOperationException($"{assembly.GetName().Name} has no MelonInfo");
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.Info = info;
            MelonMod.RegisteredMelons.Add(mod);
            MelonLogger.Msg($"Loaded {info.Name} {info.Version} by {info.Author}");
            Call(m => m.OnInitializeMelon(), mod);
            return mod;
        }

        /// <summary>
        /// One frame: time advances, the game's behaviours run their Update, then each mod updates, what
        /// was destroyed goes, and the layout groups place their children.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            UnityEngine.Time.frameCount++;
            UnityEngine.Time.deltaTime = deltaTime;
            UnityEngine.Time.time += deltaTime;
            UnityEngine.Time.unscaledTime += deltaTime;
            foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
                if (behaviour.enabled && UpdateOf(behaviour.GetType()) is { } update)
                {
                    // Unity logs what an Update throws and goes on with the frame.
                    try { update.Invoke(behaviour, null); }
                    catch (TargetInvocationException error) { Console.WriteLine($"[Unity] {error.InnerException}"); }
                }
            Call(m => m.OnUpdate());
            foreach (var grid in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.GridLayoutGroup>()) grid.Layout();
            UnityEngine.InputSystem.InputSystem.EndFrame();
        }

        // The nearest Update a behaviour's class or its bases declare, as Unity finds it.
        private static MethodInfo UpdateOf(Type type)
        {
            for (; type != null; type = type.BaseType)
                if (type.GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, Type.EmptyTypes) is { } update)
                    return update;
            return null;
        }

        public static void LoadScene(int buildIndex, string name)
        {
            UnityEngine.SceneManagement.SceneManager.SetActive(name, buildIndex);
            Call(m => m.OnSceneWasLoaded(buildIndex, name));
        }

        /// <summary>Destroys the scene's objects but those kept with DontDestroyOnLoad.</summary>
        public static void UnloadScene(int buildIndex, string name)
        {
            foreach (var go in UnityEngine.Object.All.OfType<UnityEngine.GameObject>())
                if (go.scene.name == name && go.transform.parent == null && !go.Persistent)
                    UnityEngine.Object.Destroy(go);
            UnityEngine.Object.DestroyMarked();
            Call(m => m.OnSceneWasUnloaded(buildIndex, name));
        }

        public static void Quit()
        {
            Call(m => m.OnDeinitializeMelon());
            MelonMod.RegisteredMelons.Clear();
        }

        // MelonLoader logs what a hook throws and goes on.
        private static void Call(Action<MelonMod> hook, params MelonMod[] only)
        {
            foreach (var mod in only.Length > 0 ? only : MelonMod.RegisteredMelons.ToArray())
            {
                try { hook(mod); }
                catch (Exception error) { MelonLogger.Error($"{mod.Info.Name}: {error}"); }
            }
            UnityEngine.Object.DestroyMarked();
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        /// <summary>The game folder is the working directory.</summary>
        public static string UserDataDirectory => Path.Combine(Environment.CurrentDirectory, "UserData");
        public static string MelonLoaderDirectory => Path.Combine(Environment.CurrentDirectory, "MelonLoader");
    }
}
