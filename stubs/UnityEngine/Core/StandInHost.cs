// Stand-in only, no Unity counterpart: what the engine player's host does (run frames, reset between tests, set input, declare scenes).
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandInHost
    {
        public static float FrameTime { get; set; } = 1f / 60f;

        public static bool QuitRequested => Application.s_QuitRequested;

        public static string[] SceneNames
        {
            get => (string[])SceneManager.s_BuildScenes.Clone();
            set => SceneManager.s_BuildScenes = value == null ? new string[0] : (string[])value.Clone();
        }

        public static string PersistentDataPath
        {
            get => Application.persistentDataPath;
            set => Application.s_PersistentDataPath = value;
        }

        public static string ResourcesPath
        {
            get => Resources.Root;
            set
            {
                Resources.s_Root = value;
                Resources.ClearCache();
            }
        }

        public static void RunFrame() => EngineLoop.RunFrame();

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !EngineLoop.s_QuitDone; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                if (EngineLoop.s_QuitDone)
                {
                    return false;
                }
                EngineLoop.RunFrame();
            }
            return condition();
        }

        public static void Reset()
        {
            EngineLoop.Reset();
            FrameTime = 1f / 60f;
            ResourcesPath = null;
        }

        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);
        public static void SetMouseButton(int button, bool down) => Input.SetKey(KeyCode.Mouse0 + button, down);
        public static void SetMousePosition(Vector3 position) => Input.SetMousePosition(position);
        public static void SetAxis(string axisName, float value) => Input.SetAxis(axisName, value);
        public static void SetScreenSize(int width, int height) => Screen.SetSize(width, height);
        public static Texture2D CursorTexture => Cursor.currentTexture;
    }
}
