// Stand-in for Unity's PlayerPrefs (UnityEngine): key/value store kept in playerprefs.json in PlayerPrefs.Folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Folder and Reload have no counterpart in Unity's PlayerPrefs; changing Folder or calling
        /// Reload drops every change not yet saved and rereads playerprefs.json on the next access.
        /// </summary>
        static Dictionary<string, object> values;
        static string folder = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR") ?? Directory.GetCurrentDirectory();

        public static string Folder
        {
            get { return folder; }
            set
            {
                folder = value;
                values = null;
            }
        }

        static string FilePath
        {
            get { return Path.Combine(folder, "playerprefs.json"); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        var stored = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
                        foreach (var kv in stored)
                        {
                            string v = kv.Value.Substring(2);
                            values[kv.Key] = kv.Value[0] == 'i' ? int.Parse(v, CultureInfo.InvariantCulture)
                                : kv.Value[0] == 'f' ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                        }
                    }
                }
                return values;
            }
        }

        public static void Reload()
        {
            values = null;
        }

        static T Get<T>(string key, T defaultValue)
        {
            return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Get(key, defaultValue);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Get(key, defaultValue);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        /// <summary>
        /// Only this call writes the file; unlike Unity, which also saves on application quit, this
        /// stub loses unsaved changes when the process ends.
        /// </summary>
        public static void Save()
        {
            var stored = new Dictionary<string, string>();
            foreach (var kv in Values)
            {
                stored[kv.Key] = kv.Value is int i ? "i:" + i.ToString(CultureInfo.InvariantCulture)
                    : kv.Value is float f ? "f:" + f.ToString("R", CultureInfo.InvariantCulture) : "s:" + kv.Value;
            }
            Directory.CreateDirectory(folder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(stored));
        }
    }
}
