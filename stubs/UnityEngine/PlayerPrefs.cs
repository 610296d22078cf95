// Part of the Unity engine stand-in: replaces UnityEngine.PlayerPrefs, kept in PlayerPrefs.json in the persistent data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = Load();
                }
                return values;
            }
        }

        internal static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        // Forget the cached values: the next access reads the file again (a new run).
        internal static void DropCache()
        {
            values = null;
        }

        static Dictionary<string, object> Load()
        {
            var result = new Dictionary<string, object>();
            var path = FilePath;
            if (!File.Exists(path))
            {
                return result;
            }
            try
            {
                var root = JObject.Parse(File.ReadAllText(path));
                foreach (var p in root.Properties())
                {
                    var entry = p.Value as JObject;
                    if (entry == null)
                    {
                        continue;
                    }
                    var kind = (string)entry["type"];
                    var v = entry["value"];
                    if (kind == "int")
                    {
                        result[p.Name] = (int)v;
                    }
                    else if (kind == "float")
                    {
                        result[p.Name] = (float)v;
                    }
                    else
                    {
                        result[p.Name] = (string)v ?? "";
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            return result;
        }

        public static void Save()
        {
            if (values == null)
            {
                return;
            }
            var root = new JObject();
            foreach (var pair in values)
            {
                string kind = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                root[pair.Key] = new JObject { ["type"] = kind, ["value"] = JToken.FromObject(pair.Value) };
            }
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, root.ToString(Formatting.Indented));
            File.Move(temp, path, true);
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int i ? i : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float f ? f : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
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
    }
}
