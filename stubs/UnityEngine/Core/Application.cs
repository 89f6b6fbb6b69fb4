// Stand-in for Unity's Application: a Linux player's paths and platform; Quit ends the player loop; OpenURL only logs.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public static partial class Application
    {
        internal static bool s_QuitRequested;
        internal static string s_PersistentDataPath;
        internal static int s_MainThreadId = Environment.CurrentManagedThreadId;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                if (Environment.CurrentManagedThreadId == s_MainThreadId)
                {
                    logMessageReceived?.Invoke(condition, stackTrace, type);
                }
            }
            catch (Exception)
            {
            }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = s_PersistentDataPath ?? Path.Combine(Path.GetTempPath(), "unity-standin", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>
        /// This is always LinuxPlayer, whatever the host, whereas Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// These are fixed strings here; Unity takes the version, product and company names from
        /// the player settings.
        /// </summary>
        public static string version => "1.0";
        public static string productName => "Client";
        public static string companyName => "DefaultCompany";

        public static void Quit()
        {
            if (!s_QuitRequested)
            {
                s_QuitRequested = true;
                try
                {
                    quitting?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name) => SceneManager.LoadScene(name);

        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) => SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);

        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManager.BuildIndexOf(levelName) >= 0;
    }
}
