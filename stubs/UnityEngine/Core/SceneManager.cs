// Stand-in for Unity's SceneManager and Scene: scenes are empty; the host declares the build's scene names and fills each loaded scene from sceneLoaded.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        private static int s_NextHandle;

        internal readonly int handle = ++s_NextHandle;
        internal string name;
        internal string path;
        internal int buildIndex = -1;
        internal bool isLoaded;
    }

    public partial struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal SceneData Data => SceneManager.Find(m_Handle);
        public string name => Data?.name;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static partial class SceneManager
    {
        internal static readonly SceneData s_DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", path = "", isLoaded = true };
        private static readonly List<SceneData> s_Loaded = new List<SceneData>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_PendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static SceneData s_Active;
        private static SceneData s_Creating;
        internal static string[] s_BuildScenes = new string[0];

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Reset();
        }

        internal static SceneData CreationScene => s_Creating ?? s_Active;

        internal static SceneData Find(int handle)
        {
            if (handle == s_DontDestroyScene.handle)
            {
                return s_DontDestroyScene;
            }
            return s_Loaded.Find(s => s.handle == handle);
        }

        internal static void Reset()
        {
            s_Loaded.Clear();
            s_PendingLoads.Clear();
            s_Creating = null;
            s_Active = new SceneData { name = "", path = "", isLoaded = true };
            s_Loaded.Add(s_Active);
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        private static string NameOf(string entry) => Path.GetFileNameWithoutExtension(entry);
        /// <summary>
        /// A bare entry gets a made-up path under Assets/Scenes. Unity reports the scene's real
        /// asset path.
        /// </summary>
        private static string PathOf(string entry) => entry.IndexOf('/') >= 0 ? entry : "Assets/Scenes/" + entry + ".unity";

        internal static int BuildIndexOf(string nameOrPath)
        {
            if (string.IsNullOrEmpty(nameOrPath))
            {
                return -1;
            }
            for (int i = 0; i < s_BuildScenes.Length; i++)
            {
                string entry = s_BuildScenes[i];
                if (NameOf(entry) == nameOrPath || PathOf(entry) == nameOrPath || entry == nameOrPath || PathOf(entry) == nameOrPath + ".unity")
                {
                    return i;
                }
            }
            return -1;
        }

        public static Scene GetActiveScene() => new Scene(s_Active.handle);

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded || data == s_DontDestroyScene)
            {
                return false;
            }
            SceneData previous = s_Active;
            s_Active = data;
            if (previous != data)
            {
                try
                {
                    activeSceneChanged?.Invoke(new Scene(previous.handle), scene);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            SceneData data = s_Loaded.Find(s => s.name == name || s.path == name);
            return data == null ? default : new Scene(data.handle);
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            SceneData data = s_Loaded.Find(s => s.path == scenePath || s.name == NameOf(scenePath ?? ""));
            return data == null ? default : new Scene(data.handle);
        }

        private static string BuildEntry(int index) => index >= 0 && index < s_BuildScenes.Length ? s_BuildScenes[index] : null;

        private static bool Queue(string entry, string asked, LoadSceneMode mode, AsyncOperation op)
        {
            if (entry == null)
            {
                Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            s_PendingLoads.Add((entry, mode, op));
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(BuildEntry(BuildIndexOf(sceneName)), sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(BuildEntry(sceneBuildIndex), "#" + sceneBuildIndex, mode, null);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadAsync(BuildEntry(BuildIndexOf(sceneName)), sceneName, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadAsync(BuildEntry(sceneBuildIndex), "#" + sceneBuildIndex, mode);

        private static AsyncOperation LoadAsync(string entry, string asked, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation { m_IsDone = false, m_Progress = 0f };
            return Queue(entry, asked, mode, op) ? op : null;
        }

        private static void Unload(SceneData data)
        {
            if (!s_Loaded.Contains(data))
            {
                return;
            }
            EngineLoop.DestroyScene(data);
            data.isLoaded = false;
            s_Loaded.Remove(data);
            if (s_Active == data && s_Loaded.Count > 0)
            {
                s_Active = s_Loaded[0];
            }
            try
            {
                sceneUnloaded?.Invoke(new Scene(data.handle));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void ProcessPending()
        {
            var pending = s_PendingLoads.ToArray();
            s_PendingLoads.Clear();
            foreach ((string entry, LoadSceneMode mode, AsyncOperation op) in pending)
            {
                if (op != null && !op.allowSceneActivation)
                {
                    op.m_Progress = 0.9f;
                    s_PendingLoads.Add((entry, mode, op));
                    continue;
                }
                Load(entry, mode);
                op?.Complete();
            }
        }

        private static void Load(string entry, LoadSceneMode mode)
        {
            SceneData scene = new SceneData { name = NameOf(entry), path = PathOf(entry), buildIndex = Array.IndexOf(s_BuildScenes, entry), isLoaded = true };
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_Loaded.ToArray())
                {
                    Unload(old);
                }
                // The active scene is switched here without raising activeSceneChanged. Unity
                // raises that event when a single-mode load replaces the active scene.
                s_Active = scene;
                Time.LevelLoaded();
            }
            s_Loaded.Add(scene);
            SceneData previousCreating = s_Creating;
            s_Creating = scene;
            try
            {
                sceneLoaded?.Invoke(new Scene(scene.handle), mode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Creating = previousCreating;
            }
        }
    }
}
