// Stand-in for Unity's Screen, Resolution and QualitySettings: sizes and settings kept as set, nothing displayed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static partial class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;
        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRate = 60 };

        public static Resolution[] resolutions
        {
            get
            {
                // This is a fixed list at 60 Hz, unlike Unity, which lists the display's supported
                // modes.
                int[,] sizes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 1024 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
                List<Resolution> list = new List<Resolution>();
                for (int i = 0; i < sizes.GetLength(0); i++)
                {
                    list.Add(new Resolution { width = sizes[i, 0], height = sizes[i, 1], refreshRate = 60 });
                }
                if (!list.Exists(r => r.width == s_Width && r.height == s_Height))
                {
                    list.Add(currentResolution);
                    list.Sort((a, b) => a.width != b.width ? a.width.CompareTo(b.width) : a.height.CompareTo(b.height));
                }
                return list.ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetSize(width, height);
            fullScreen = fullscreen;
        }

        internal static void SetSize(int width, int height)
        {
            s_Width = Math.Max(1, width);
            s_Height = Math.Max(1, height);
        }
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }

    public static partial class QualitySettings
    {
        private static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int s_Level = 5;

        public static string[] names => (string[])s_Names.Clone();

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = Math.Clamp(index, 0, s_Names.Length - 1);
        }

        public static float shadowDistance { get; set; } = 150f;
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
    }
}
