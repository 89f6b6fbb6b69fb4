// Stand-in for Unity's PlayerPrefs: typed values kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static Dictionary<string, string[]> s_Values;
        private static string s_LoadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string[]> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_LoadedFrom != path)
                {
                    s_LoadedFrom = path;
                    s_Values = new Dictionary<string, string[]>();
                    try
                    {
                        if (File.Exists(path))
                        {
                            s_Values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)) ?? s_Values;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs could not be read from " + path + ": " + e.Message);
                    }
                }
                return s_Values;
            }
        }

        private static void Set(string key, string type, string value)
        {
            lock (s_Lock)
            {
                Values[key] = new[] { type, value };
                // The whole file is rewritten on every change. Unity keeps changes in memory and
                // writes them only on Save or when the application quits.
                Write();
            }
        }

        private static bool TryGet(string key, string type, out string value)
        {
            lock (s_Lock)
            {
                if (key != null && Values.TryGetValue(key, out string[] entry) && entry.Length == 2 && entry[0] == type)
                {
                    value = entry[1];
                    return true;
                }
            }
            value = null;
            return false;
        }

        private static void Write()
        {
            try
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values));
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs could not be written: " + e.Message);
            }
        }

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "string", value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => TryGet(key, "int", out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => TryGet(key, "float", out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => TryGet(key, "string", out string v) ? v : defaultValue;

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return key != null && Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                if (key != null && Values.Remove(key))
                {
                    Write();
                }
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                _ = Values;
                Write();
            }
        }
    }
}
