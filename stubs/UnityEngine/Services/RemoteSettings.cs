// Part of the Unity engine stand-in: replaces RemoteSettings (values from the flat JSON file Host.RemoteSettingsFile names, Updated raised on the frame loop).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // The file is read on first use (again when Host.RemoteSettingsFile names another file) and at each Updated.
    // Updated is raised before Update of the first frame, as Unity does once its first fetch is in, and on the
    // frame after ForceUpdate. A test sets values with: Host.RemoteSettingsFile = path; RemoteSettings.ForceUpdate();
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;

        static Dictionary<string, JToken> values;
        static string loadedFrom;
        static bool started;
        static bool pending;

        [ModuleInitializer]
        internal static void Init()
        {
            Frame.BeforeUpdate += Raise;
            Frame.ResetState += () =>
            {
                values = null;
                loadedFrom = null;
                started = pending = false;
                Updated = null;
            };
        }

        static void Load()
        {
            values = new Dictionary<string, JToken>();
            loadedFrom = Host.RemoteSettingsFile;
            // With no file named, or a named file that does not exist, the set stays empty and
            // nothing is logged, so every getter returns its default and HasKey is false; only a
            // file that exists but does not parse as a JSON object is logged.
            if (string.IsNullOrEmpty(loadedFrom) || !File.Exists(loadedFrom))
            {
                return;
            }
            try
            {
                foreach (var p in JObject.Parse(File.ReadAllText(loadedFrom)).Properties())
                {
                    values[p.Name] = p.Value;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("RemoteSettings: cannot read " + loadedFrom + ": " + e.Message);
            }
        }

        static JToken Value(string key, JTokenType a, JTokenType b)
        {
            if (values == null || loadedFrom != Host.RemoteSettingsFile)
            {
                Load();
            }
            JToken v;
            return key != null && values.TryGetValue(key, out v) && (v.Type == a || v.Type == b || a == JTokenType.None) ? v : null;
        }

        static void Raise()
        {
            if (!started)
            {
                started = pending = true;
            }
            if (!pending)
            {
                return;
            }
            pending = false;
            Load();
            var handlers = Updated;
            if (handlers == null)
            {
                return;
            }
            foreach (UpdatedEventHandler h in handlers.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public static void ForceUpdate()
        {
            pending = true;
        }

        public static bool HasKey(string key)
        {
            return Value(key, JTokenType.None, JTokenType.None) != null;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            var v = Value(key, JTokenType.Integer, JTokenType.Float);
            return v == null ? defaultValue : (int)(double)v;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            var v = Value(key, JTokenType.Integer, JTokenType.Float);
            return v == null ? defaultValue : (float)v;
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            var v = Value(key, JTokenType.Boolean, JTokenType.Boolean);
            return v == null ? defaultValue : (bool)v;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            var v = Value(key, JTokenType.String, JTokenType.String);
            return v == null ? defaultValue : (string)v;
        }
    }
}
