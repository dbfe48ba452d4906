// Stands in for Unity's UnityEngine.SceneManagement: scenes registered by name with their root classes (EngineHost.RegisterScene), created on load.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int _handle;
        internal Scene(int handle) => _handle = handle;
        internal int handle => _handle;
        SceneManager.Info info { get { var h = _handle; return SceneManager.Loaded.Find(i => i.handle == h); } }

        public string name => _handle == -1 ? "DontDestroyOnLoad" : info?.name;
        /// <summary>
        /// The path is always "Assets/Scenes/" plus the name, with no file behind it. For a handle
        /// that is not loaded the name is null, giving "Assets/Scenes/.unity".
        /// </summary>
        public string path => "Assets/Scenes/" + name + ".unity";
        public int buildIndex => info?.buildIndex ?? -1;
        public bool isLoaded => info != null || _handle == -1;
        public bool IsValid() => isLoaded;
        public GameObject[] GetRootGameObjects() { var h = _handle; return World.Roots().Where(g => g._scene == h).ToArray(); }

        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;
        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
        public override bool Equals(object o) => o is Scene s && s._handle == _handle;
        public override int GetHashCode() => _handle;
    }

    public static class SceneManager
    {
        internal sealed class Info
        {
            internal int handle, buildIndex;
            internal string name;
        }

        static readonly List<(string name, Type[] roots)> Registered = new List<(string, Type[])>();
        static readonly List<(Action run, AsyncOperation op)> Pending = new List<(Action, AsyncOperation)>();
        internal static readonly List<Info> Loaded = new List<Info>();
        internal static int activeHandle;
        static int _lastHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => Loaded.Count;
        public static int sceneCountInBuildSettings => Registered.Count;
        public static Scene GetActiveScene() => new Scene(activeHandle);
        public static Scene GetSceneAt(int index) => new Scene(Loaded[index].handle);
        public static Scene[] GetAllScenes() => Loaded.Select(i => new Scene(i.handle)).ToArray();
        public static Scene GetSceneByName(string name) => new Scene(Loaded.Find(i => i.name == name)?.handle ?? 0);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == -1) return false;
            activeHandle = scene.handle;
            return true;
        }

        internal static void Register(string name, Type[] roots) => Registered.Add((name, roots));

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            LoadSceneAsync(GetSceneIndex(sceneName), mode);

        internal static int GetSceneIndex(string name) => Registered.FindIndex(s => s.name == name);
        internal static string GetScenePath(int buildIndex) =>
            buildIndex >= 0 && buildIndex < Registered.Count ? "Assets/Scenes/" + Registered[buildIndex].name + ".unity" : "";

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Registered.Count)
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been registered (EngineHost.RegisterScene).");
                return null;
            }
            var op = new AsyncOperation();
            Pending.Add((() => Load(sceneBuildIndex, mode), op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(new Scene(Loaded.Find(i => i.buildIndex == sceneBuildIndex)?.handle ?? 0));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded || Loaded.Count < 2) return null;
            var op = new AsyncOperation();
            Pending.Add((() => Unload(scene.handle), op));
            return op;
        }

        // Run by the host at the start of a frame, as Unity finishes a load on a later frame.
        internal static void ProcessPending()
        {
            while (Pending.Count > 0 && Pending[0].op.allowSceneActivation)
            {
                var (run, op) = Pending[0];
                Pending.RemoveAt(0);
                run();
                op.Finish();
            }
        }

        static void Unload(int handle)
        {
            foreach (var g in World.Roots().Where(g => g._scene == handle)) World.DestroyNow(g);
            var info = Loaded.Find(i => i.handle == handle);
            if (info == null) return;
            Loaded.Remove(info);
            // When the active scene is unloaded, the first scene still loaded becomes active, or
            // handle 0 when none is left.
            if (activeHandle == handle) activeHandle = Loaded.FirstOrDefault()?.handle ?? 0;
            Messages.Safe(sceneUnloaded, new Scene(handle));
        }

        internal static void Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var old in Loaded.ToArray()) Unload(old.handle);
            var info = new Info { handle = ++_lastHandle, buildIndex = index, name = Registered[index].name };
            Loaded.Add(info);
            if (mode == LoadSceneMode.Single || activeHandle == 0) activeHandle = info.handle;
            // Objects made while no scene is active carry handle 0, and each load takes them into
            // the new scene.
            foreach (var g in World.objects.Where(g => g._scene == 0)) g._scene = info.handle;

            World.Build(() =>
            {
                World.deferredFill = new List<Component>();
                try
                {
                    // A scene holds no saved objects. Each registered root class gets a new object
                    // named after the class's short name, with that component added. Serialized
                    // fields are filled only once all of them exist. The finally block still fills
                    // those already made if one throws.
                    foreach (var t in Registered[index].roots)
                        new GameObject(t.Name) { _scene = info.handle }.AddComponent(t);
                }
                finally
                {
                    var fill = World.deferredFill;
                    World.deferredFill = null;
                    foreach (var c in fill) Serialized.Fill(c, c.transform);
                }
            });
            World.Broadcast("OnLevelWasLoaded", index);
            Messages.Safe(sceneLoaded, new Scene(info.handle), mode);
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.GetScenePath(buildIndex);
    }
}
