// Stands in for the Unity engine's scene management (UnityEngine.SceneManagement) and
// AsyncOperation. There are no scene files here: the host registers a builder for each scene by
// name (SceneManager.RegisterScene), and loading a scene runs its builder, holding Awake and
// OnEnable back until the whole scene exists, as the engine does. Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action m_Work;
        bool m_Done;
        float m_Progress;

        public bool isDone => m_Done;
        public float progress => m_Progress;
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal AsyncOperation(Action work)
        {
            m_Work = work;
            EngineHost.s_UpdateHooks.Add(Advance);
        }

        void Advance()
        {
            if (m_Done) return;
            // Progress counts update calls, not real loading. It is 0.45 after the first call and
            // 0.9 after the second, when the work runs if activation is allowed. completed then
            // fires even if the work throws.
            m_Progress = Math.Min(0.9f, m_Progress + 0.45f);
            if (m_Progress < 0.9f || !allowSceneActivation) return;
            EngineHost.s_UpdateHooks.Remove(Advance);
            try { m_Work?.Invoke(); }
            finally
            {
                m_Progress = 1f;
                m_Done = true;
                completed?.Invoke(this);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        internal int handle;
        internal string name;
        internal string path;
        internal bool isLoaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data) { m_Data = data; }

        public int handle => m_Data?.handle ?? 0;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;

        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.m_Data, b.m_Data);
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public bool Equals(Scene other) => this == other;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static SceneData s_Active;
        static SceneData s_Building;
        static SceneData s_DontDestroy;
        static int s_NextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>The host's part: what loading the named scene builds.</summary>
        public static void RegisterScene(string name, Action build)
        {
            s_Builders[name] = build;
        }

        internal static SceneData DontDestroyOnLoadScene
        {
            get
            {
                if (s_DontDestroy == null)
                    s_DontDestroy = new SceneData { handle = --s_NextHandle, name = "DontDestroyOnLoad", isLoaded = true };
                return s_DontDestroy;
            }
        }

        internal static IEnumerable<SceneData> AllScenes()
        {
            foreach (var s in s_Loaded.ToArray()) yield return s;
            if (s_DontDestroy != null) yield return s_DontDestroy;
        }

        internal static SceneData SceneForNewObjects()
        {
            if (s_Building != null) return s_Building;
            if (s_Active != null && s_Active.isLoaded) return s_Active;
            s_Active = NewScene("Untitled", null);
            return s_Active;
        }

        internal static void ResetAll()
        {
            s_Loaded.Clear();
            s_Active = null;
            s_Building = null;
            s_DontDestroy = null;
            s_Builders.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        static SceneData NewScene(string name, string path)
        {
            var data = new SceneData
            {
                handle = ++s_NextHandle,
                name = name,
                path = path ?? "Assets/Scenes/" + name + ".unity",
                isLoaded = true,
            };
            s_Loaded.Add(data);
            return data;
        }

        static string NameOf(string sceneNameOrPath) => Path.GetFileNameWithoutExtension(sceneNameOrPath ?? string.Empty);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || ReferenceEquals(scene.m_Data, s_DontDestroy)) return false;
            var old = new Scene(s_Active);
            s_Active = scene.m_Data;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in s_Loaded)
                if (s.name == name || s.path == name) return new Scene(s);
            return default;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>Loads at once (the engine finishes on the next frame; the difference does not matter here).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Build(NameOf(sceneName), sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            string name = NameOf(sceneName);
            if (!s_Builders.ContainsKey(name))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return new AsyncOperation(() => Build(name, sceneName, mode));
        }

        static void Build(string name, string requested, LoadSceneMode mode)
        {
            if (!s_Builders.TryGetValue(name, out var builder))
            {
                Debug.LogError($"Scene '{requested}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in s_Loaded.ToArray()) Unload(s);
            }
            var data = NewScene(name, requested.Contains("/") ? requested : null);
            var previous = s_Building;
            s_Building = data;
            EngineHost.BeginDeferActivation();
            try { builder(); }
            finally
            {
                s_Building = previous;
                EngineHost.EndDeferActivation();
            }
            if (s_Active == null || !s_Active.isLoaded || mode == LoadSceneMode.Single) s_Active = data;
            Time.s_TimeSinceLevelLoad = 0f;
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(NameOf(sceneName)));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The last loaded scene can be unloaded here, which leaves no active scene. Unity
            // refuses to unload the last loaded scene.
            if (!scene.isLoaded) return null;
            var data = scene.m_Data;
            return new AsyncOperation(() => Unload(data));
        }

        static void Unload(SceneData data)
        {
            if (!data.isLoaded) return;
            foreach (var go in data.roots.ToArray()) EngineHost.DestroyNow(go);
            data.isLoaded = false;
            s_Loaded.Remove(data);
            if (ReferenceEquals(s_Active, data)) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
            sceneUnloaded?.Invoke(new Scene(data));
        }
    }
}
