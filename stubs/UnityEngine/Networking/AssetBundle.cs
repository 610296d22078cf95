// Part of the Unity engine stand-in: replaces AssetBundle (a zip archive, one entry per asset), AssetBundleRequest, Caching, Cache and CachedAssetBundle (a folder under persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Only asset is given here; Unity's AssetBundleRequest also has allAssets, which this stub
    /// lacks.
    /// </summary>
    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset
        {
            get { return m_Asset; }
        }
    }

    // Entries are assets named by their path without extension, also found by file name alone (case-insensitive).
    // They load as Resources files of that extension do (.txt/.json/.bytes/.xml TextAsset, .png/.jpg Texture2D or
    // Sprite, .wav AudioClip); anything else is a blank object of the asked type (a prefab for GameObject). A .prefab entry
    // may hold the Resources path of a prefab the host registered: that prefab is the bundle's asset.
    // Two bundles of one name cannot be loaded at once.
    public sealed class AssetBundle : Object
    {
        sealed class Entry
        {
            internal string path;
            internal byte[] data;
            internal readonly List<Object> assets = new List<Object>();
        }

        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        static readonly List<AssetBundleRequest> requests = new List<AssetBundleRequest>();
        readonly List<Entry> m_Entries = new List<Entry>();

        [ModuleInitializer]
        internal static void Init()
        {
            Frame.BeforeUpdate += () =>
            {
                var done = requests.ToArray();
                requests.Clear();
                foreach (var r in done)
                {
                    r.Complete();
                }
            };
            Frame.ResetState += () =>
            {
                loaded.Clear();
                requests.Clear();
                Caching.Reset();
            };
        }

        AssetBundle()
        {
        }

        internal static AssetBundle Load(byte[] bytes, string name, uint crc)
        {
            name = name ?? "";
            uint actual = Crc32.Compute(bytes);
            if (crc != 0 && actual != crc)
            {
                Debug.LogError("CRC Mismatch. Provided " + crc + ", calculated " + actual + " from data. Will not load AssetBundle '" + name + "'");
                return null;
            }
            loaded.RemoveAll(b => b.destroyed);
            if (name.Length > 0 && loaded.Exists(b => b.m_Name == name))
            {
                Debug.LogError("The AssetBundle '" + name + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { m_Name = name };
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    foreach (var e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/"))
                        {
                            continue;
                        }
                        var data = new MemoryStream();
                        using (var s = e.Open())
                        {
                            s.CopyTo(data);
                        }
                        bundle.m_Entries.Add(new Entry { path = e.FullName.Replace('\\', '/'), data = data.ToArray() });
                    }
                }
            }
            catch (InvalidDataException)
            {
                DestroyNow(bundle);
                Debug.LogError("Failed to decompress data for the AssetBundle '" + name + "'.");
                return null;
            }
            bundle.MarkAsset();
            loaded.Add(bundle);
            return bundle;
        }

        public string[] GetAllAssetNames()
        {
            return m_Entries.ConvertAll(e => e.path.ToLowerInvariant()).ToArray();
        }

        // Loaded at once; the request completes before Update of the next frame.
        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            var request = new AssetBundleRequest { m_Asset = LoadAsset(name, typeof(T)) };
            requests.Add(request);
            return request;
        }

        /// <summary>
        /// Private in this stub and reached only through LoadAssetAsync, while Unity's LoadAsset,
        /// with its generic form, is public and loads at once.
        /// </summary>
        Object LoadAsset(string name, Type type)
        {
            if (destroyed || name == null)
            {
                return null;
            }
            foreach (var e in m_Entries)
            {
                var path = e.path;
                var file = Path.GetFileName(path);
                if (Same(name, path) || Same(name, StripExtension(path)) || Same(name, file) || Same(name, StripExtension(file)))
                {
                    var asset = LoadEntry(e, type);
                    if (asset != null)
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        static string StripExtension(string path)
        {
            int dot = path.LastIndexOf('.');
            return dot > path.LastIndexOf('/') ? path.Substring(0, dot) : path;
        }

        // One object per asset and type, as Unity gives the same object to every load.
        static Object LoadEntry(Entry e, Type type)
        {
            foreach (var o in e.assets)
            {
                if (o != null && type.IsInstanceOfType(o))
                {
                    return o;
                }
            }
            var ext = Path.GetExtension(e.path).ToLowerInvariant();
            var tmp = Path.Combine(Path.GetTempPath(), "assetbundle-" + Guid.NewGuid().ToString("N") + ext);
            Object asset;
            try
            {
                File.WriteAllBytes(tmp, e.data);
                asset = Resources.LoadFromFile(tmp, type) ?? Placeholder(type, ext, e.data, Path.GetFileNameWithoutExtension(e.path));
            }
            finally
            {
                File.Delete(tmp);
            }
            if (asset == null)
            {
                return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(e.path);
            asset.MarkAsset();
            e.assets.Add(asset);
            return asset;
        }

        static Object Placeholder(Type type, string ext, byte[] data, string name)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || (type == typeof(Object) && ext == ".prefab"))
            {
                var text = ext == ".prefab" ? System.Text.Encoding.UTF8.GetString(data).Trim() : "";
                var go = (text.Length > 0 ? Resources.Load(text, typeof(GameObject)) as GameObject : null) ?? Host.CreatePrefab(name);
                return type == typeof(GameObject) || type == typeof(Object) ? go : type == typeof(Transform) ? go.transform : (Object)go.AddComponent(type);
            }
            if (type.IsAbstract || type == typeof(Object))
            {
                return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(data) : null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return ScriptableObject.CreateInstance(type);
            }
            try
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }
    }

    public struct CachedAssetBundle
    {
        string m_Name;
        Hash128 m_Hash;

        public CachedAssetBundle(string name, Hash128 hash)
        {
            m_Name = name;
            m_Hash = hash;
        }

        public string name
        {
            get { return m_Name; }
        }

        public Hash128 hash
        {
            get { return m_Hash; }
        }
    }

    // A handle to the one cache folder Caching has.
    public struct Cache
    {
        int m_Handle;

        internal Cache(int handle)
        {
            m_Handle = handle;
        }

        public bool valid
        {
            get { return m_Handle == 1; }
        }

        // Seconds a bundle stays cached without being used (at most 150 days).
        public int expirationDelay
        {
            get { return Caching.expiration; }
            set
            {
                if (valid)
                {
                    Caching.expiration = Mathf.Clamp(value, 1, Caching.MaxExpiration);
                }
            }
        }
    }

    // Bundles by name (the URL's file name) and version hash: <persistentDataPath>/UnityCache/<name>/<hash>/__data.
    public static class Caching
    {
        internal const int MaxExpiration = 12960000;
        internal static int expiration = MaxExpiration;

        internal static void Reset()
        {
            expiration = MaxExpiration;
        }

        static string Folder(string name)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return Path.Combine(Application.persistentDataPath, "UnityCache", name.Length == 0 ? "_" : name);
        }

        internal static string NameOf(string url)
        {
            url = url ?? "";
            int q = url.IndexOfAny(new[] { '?', '#' });
            if (q >= 0)
            {
                url = url.Substring(0, q);
            }
            return url.Substring(url.LastIndexOf('/') + 1);
        }

        public static int cacheCount
        {
            // Always one cache in this stub; Unity's count grows with each cache added through
            // Caching.AddCache, a method this stub does not have.
            get { return 1; }
        }

        public static Cache GetCacheAt(int cacheIndex)
        {
            if (cacheIndex != 0)
            {
                throw new ArgumentException("Invalid cache index " + cacheIndex);
            }
            return new Cache(1);
        }

        // Bundles unused for longer than the expiration delay are dropped.
        internal static byte[] Read(string name, Hash128 hash)
        {
            var file = Path.Combine(Folder(name), hash.ToString(), "__data");
            if (!File.Exists(file))
            {
                return null;
            }
            if ((DateTime.UtcNow - File.GetLastWriteTimeUtc(file)).TotalSeconds > expiration)
            {
                Directory.Delete(Path.GetDirectoryName(file), true);
                return null;
            }
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
            return File.ReadAllBytes(file);
        }

        internal static void Write(string name, Hash128 hash, byte[] data)
        {
            var dir = Path.Combine(Folder(name), hash.ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "__data"), data);
        }

        public static bool IsVersionCached(string url, Hash128 hash)
        {
            var file = Path.Combine(Folder(NameOf(url)), hash.ToString(), "__data");
            return File.Exists(file) && (DateTime.UtcNow - File.GetLastWriteTimeUtc(file)).TotalSeconds <= expiration;
        }

        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            var dir = Folder(assetBundleName ?? "");
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            return true;
        }
    }

    internal static class Crc32
    {
        static readonly uint[] table = MakeTable();

        static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                t[i] = c;
            }
            return t;
        }

        internal static uint Compute(byte[] data)
        {
            uint c = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                c = table[(c ^ b) & 0xFF] ^ (c >> 8);
            }
            return c ^ 0xFFFFFFFFu;
        }
    }
}
