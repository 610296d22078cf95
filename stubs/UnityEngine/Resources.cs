// Part of the Unity engine stand-in: replaces UnityEngine.Resources (host-registered objects, then files under the Resources root) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        string m_Text;
        byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    m_Text = new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');
                }
                return m_Text;
            }
        }

        public byte[] bytes
        {
            get { return m_Bytes ?? Encoding.UTF8.GetBytes(m_Text); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    // Load order: objects the host registered under the path, then assets already loaded (one instance per asset),
    // then files <root>/<path>.<ext> read by the loader registered for their extension.
    // Other parts add loaders with Resources.AddLoader(".png", (file, type) => ...) from a [ModuleInitializer];
    // a loader returns null when it cannot give the asked type.
    // A .json file gives a ScriptableObject (or other Object) filled by JsonUtility: of the type its top-level
    // "m_Script" string names (full or simple type name) when that fits the asked type, else of the asked type
    // when it is concrete; a TextAsset when asked for TextAsset or Object without "m_Script". In it an object
    // reference is given as the Resources path of the asset it names.
    public static class Resources
    {
        static readonly List<KeyValuePair<string, Func<string, Type, Object>>> loaders = new List<KeyValuePair<string, Func<string, Type, Object>>>
        {
            new KeyValuePair<string, Func<string, Type, Object>>(".json", LoadJson),
            new KeyValuePair<string, Func<string, Type, Object>>(".txt", LoadText),
            new KeyValuePair<string, Func<string, Type, Object>>(".bytes", LoadText),
            new KeyValuePair<string, Func<string, Type, Object>>(".xml", LoadText),
            new KeyValuePair<string, Func<string, Type, Object>>(".csv", LoadText)
        };
        static readonly Dictionary<string, List<Object>> registered = new Dictionary<string, List<Object>>();
        static readonly Dictionary<string, List<Object>> loaded = new Dictionary<string, List<Object>>();
        static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
        static string m_Root = DefaultRoot;

        static string DefaultRoot
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        internal static string Root
        {
            get { return m_Root; }
            set
            {
                m_Root = string.IsNullOrEmpty(value) ? DefaultRoot : value;
                loaded.Clear();
            }
        }

        internal static void AddLoader(string extension, Func<string, Type, Object> loader)
        {
            loaders.Add(new KeyValuePair<string, Func<string, Type, Object>>(extension.ToLowerInvariant(), loader));
        }

        internal static void Register(string path, Object asset)
        {
            var go = asset as GameObject;
            if (!(go is null))
            {
                if (!go.isAsset || go.GetInstanceID() < 0)
                {
                    if (go.activeInHierarchy && !go.isAsset)
                    {
                        Lifecycle.DeactivateTree(go);
                    }
                    go.MarkAssetRecursive();
                }
            }
            else
            {
                asset.MarkAsset();
            }
            var key = Key(path);
            List<Object> list;
            if (!registered.TryGetValue(key, out list))
            {
                registered[key] = list = new List<Object>();
            }
            list.Insert(0, asset);
        }

        internal static void Reset()
        {
            registered.Clear();
            loaded.Clear();
            m_Root = DefaultRoot;
        }

        static string Key(string path)
        {
            return path.Replace('\\', '/').Trim('/').ToLowerInvariant();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            var type = systemTypeInstance ?? typeof(Object);
            var key = Key(path);
            var found = FindIn(registered, key, type) ?? FindIn(loaded, key, type);
            if (!(found is null))
            {
                return found;
            }
            foreach (var file in FindFiles(key))
            {
                var asset = LoadFromFile(file, type);
                if (asset is null)
                {
                    continue;
                }
                asset.name = Path.GetFileNameWithoutExtension(file);
                asset.MarkAsset();
                List<Object> list;
                if (!loaded.TryGetValue(key, out list))
                {
                    loaded[key] = list = new List<Object>();
                }
                list.Add(asset);
                return Match(asset, type);
            }
            return null;
        }

        static Object FindIn(Dictionary<string, List<Object>> table, string key, Type type)
        {
            List<Object> list;
            if (!table.TryGetValue(key, out list))
            {
                return null;
            }
            foreach (var o in list)
            {
                var m = Match(o, type);
                if (!(m is null))
                {
                    return m;
                }
            }
            return null;
        }

        static Object Match(Object o, Type type)
        {
            if (o.destroyed)
            {
                return null;
            }
            if (type.IsInstanceOfType(o))
            {
                return o;
            }
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        // Reads one file as the asked type with the loaders of its extension (also for asset bundles).
        internal static Object LoadFromFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            for (int i = loaders.Count - 1; i >= 0; i--)
            {
                if (loaders[i].Key != ext)
                {
                    continue;
                }
                Object asset = null;
                try
                {
                    asset = loaders[i].Value(file, type);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (!(asset is null))
                {
                    return asset;
                }
            }
            return null;
        }

        static IEnumerable<string> FindFiles(string key)
        {
            int slash = key.LastIndexOf('/');
            var dir = ResolveDirectory(slash < 0 ? "" : key.Substring(0, slash));
            if (dir == null)
            {
                yield break;
            }
            var name = slash < 0 ? key : key.Substring(slash + 1);
            var files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase)
                    && !file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                {
                    yield return file;
                }
            }
        }

        static string ResolveDirectory(string relative)
        {
            var dir = m_Root;
            if (!Directory.Exists(dir))
            {
                return null;
            }
            foreach (var part in relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = null;
                foreach (var sub in Directory.GetDirectories(dir))
                {
                    if (string.Equals(Path.GetFileName(sub), part, StringComparison.OrdinalIgnoreCase))
                    {
                        next = sub;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                dir = next;
            }
            return dir;
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return (T[])LoadAll(path, typeof(T));
        }

        // Everything in the folder and its subfolders (or the one asset the path names).
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            var result = new List<Object>();
            var key = Key(path ?? "");
            var prefix = key.Length == 0 ? "" : key + "/";
            foreach (var pair in registered)
            {
                if (pair.Key == key || pair.Key.StartsWith(prefix))
                {
                    foreach (var o in pair.Value)
                    {
                        Add(result, Match(o, type));
                    }
                }
            }
            var dir = ResolveDirectory(key);
            if (dir != null)
            {
                var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var file in files)
                {
                    if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var rel = Path.GetRelativePath(m_Root, file).Replace('\\', '/');
                    var fileKey = Key(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length));
                    Add(result, Load(fileKey, type));
                }
            }
            else
            {
                Add(result, Load(key, type));
            }
            return Object.ToTypedArray(result, type);
        }

        static void Add(List<Object> list, Object o)
        {
            if (!(o is null) && !list.Contains(o))
            {
                list.Add(o);
            }
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return (T[])FindObjectsOfTypeAll(typeof(T));
        }

        // Every object alive: scene objects active or not, assets, DontDestroyOnLoad objects.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var result = new List<Object>();
            foreach (var o in Object.Snapshot())
            {
                if (!o.destroyed && type.IsInstanceOfType(o))
                {
                    result.Add(o);
                }
            }
            return Object.ToTypedArray(result, type);
        }

        /// <summary>
        /// Unity unloads assets that nothing references. This stub only drops destroyed assets from
        /// its cache of loaded files, and it returns an operation that is already complete.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            foreach (var list in loaded.Values)
            {
                list.RemoveAll(o => o.destroyed);
            }
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        // ---- Built-in loaders

        static Object LoadText(string file, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            return new TextAsset(File.ReadAllBytes(file));
        }

        static Object LoadJson(string file, Type type)
        {
            var text = File.ReadAllText(file);
            if (type == typeof(TextAsset))
            {
                return new TextAsset(File.ReadAllBytes(file));
            }
            var target = ScriptType(text);
            if (target != null && !type.IsAssignableFrom(target))
            {
                target = null;
            }
            if (target == null && !type.IsAbstract && type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                target = type;
            }
            if (target == null || target.IsAbstract)
            {
                return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) : null;
            }
            var asset = typeof(ScriptableObject).IsAssignableFrom(target)
                ? ScriptableObject.CreateWithoutMessages(target)
                : (Object)Activator.CreateInstance(target, true);
            asset.name = Path.GetFileNameWithoutExtension(file);
            asset.MarkAsset();
            bool outer = JsonUtility.assetReferences;
            JsonUtility.assetReferences = true;
            try
            {
                JsonUtility.FromJsonOverwrite(text, asset);
            }
            finally
            {
                JsonUtility.assetReferences = outer;
            }
            if (asset is ScriptableObject so)
            {
                Lifecycle.AwakenScriptableObject(so);
            }
            return asset;
        }

        static Type ScriptType(string json)
        {
            string name;
            try
            {
                name = (string)(JToken.Parse(json) as JObject)?["m_Script"];
            }
            catch (Exception)
            {
                return null;
            }
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (typesByName)
            {
                Type found;
                if (typesByName.TryGetValue(name, out found))
                {
                    return found;
                }
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = asm.GetTypes();
                    }
                    catch (System.Reflection.ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    foreach (var t in types)
                    {
                        if (t != null && typeof(Object).IsAssignableFrom(t) && (t.FullName == name || (found == null && t.Name == name)))
                        {
                            found = t;
                            if (t.FullName == name)
                            {
                                break;
                            }
                        }
                    }
                    if (found != null && found.FullName == name)
                    {
                        break;
                    }
                }
                typesByName[name] = found;
                return found;
            }
        }
    }
}
