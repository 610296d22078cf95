// Part of the Unity engine stand-in: replaces UnityEngine.Shader, Material and MaterialPropertyBlock (named property bags; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Values by property id (Shader.PropertyToID); texture scale/offset live under "<name>_ST" as Unity keeps them.
    internal sealed class PropertyBag
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        internal T Get<T>(int id)
        {
            object v;
            return values.TryGetValue(id, out v) && v is T t ? t : default(T);
        }

        internal void Set(int id, object value)
        {
            values[id] = value;
        }

        internal void CopyFrom(PropertyBag other)
        {
            values.Clear();
            foreach (var pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        internal float GetFloat(int id)
        {
            object v;
            if (!values.TryGetValue(id, out v))
            {
                return 0f;
            }
            return v is int i ? i : v is float f ? f : 0f;
        }

        internal Vector4 GetVector(int id)
        {
            object v;
            if (!values.TryGetValue(id, out v))
            {
                return Vector4.zero;
            }
            return v is Color c ? (Vector4)c : v is Vector4 w ? w : Vector4.zero;
        }

        internal Color GetColor(int id)
        {
            object v;
            if (!values.TryGetValue(id, out v))
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            return v is Vector4 w ? (Color)w : v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        }
    }

    // Shaders cannot be compiled here: Find gives one Shader object per name, and a material has the properties
    // that were set on it (or copied into it).
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        internal static readonly PropertyBag globals = new PropertyBag();

        static Shader()
        {
            Frame.ResetState += () =>
            {
                byName.Clear();
                globals.values.Clear();
            };
        }

        Shader()
        {
        }

        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            Shader s;
            if (!byName.TryGetValue(name, out s) || s.destroyed)
            {
                s = new Shader { m_Name = name };
                s.MarkAsset();
                byName[name] = s;
            }
            return s;
        }

        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false when the shader cannot run on
        /// the current graphics device.
        /// </summary>
        public bool isSupported
        {
            get { return true; }
        }

        /// <summary>
        /// A fixed 2000 here, whatever the shader. In Unity the queue comes from the shader's own
        /// tags, so in this stub a material with no queue of its own always reports 2000.
        /// </summary>
        internal int renderQueue
        {
            get { return 2000; }
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name ?? "", out id))
                {
                    id = ids.Count + 1;
                    ids[name ?? ""] = id;
                }
                return id;
            }
        }

        public static void SetGlobalColor(string name, Color value)
        {
            globals.Set(PropertyToID(name), value);
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            globals.Set(PropertyToID(name), value);
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
            globals.Set(PropertyToID(name), value);
        }

    }

    public class Material : Object
    {
        internal PropertyBag bag = new PropertyBag();
        internal HashSet<string> keywords = new HashSet<string>();
        Shader m_Shader;
        int m_RenderQueue = -1;

        public Material(Shader shader)
        {
            if (shader is null)
            {
                throw new ArgumentNullException("shader");
            }
            m_Shader = shader;
            m_Name = "";
        }

        public Material(Material source)
        {
            if (source is null)
            {
                throw new ArgumentNullException("source");
            }
            m_Shader = source.m_Shader;
            m_Name = source.name;
            CopyPropertiesFromMaterial(source);
            m_RenderQueue = source.m_RenderQueue;
        }

        internal override void AfterClone(Object original)
        {
            var src = (Material)original;
            bag = new PropertyBag();
            bag.CopyFrom(src.bag);
            keywords = new HashSet<string>(src.keywords);
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : m_Shader is null ? 2000 : m_Shader.renderQueue; }
            set { m_RenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public string[] shaderKeywords
        {
            get { return new List<string>(keywords).ToArray(); }
            set { keywords = new HashSet<string>(value ?? new string[0]); }
        }

        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        /// <summary>
        /// True only once a value has been set or copied under that id, unlike Unity, which answers
        /// whether the material's shader declares the property, whether or not a value was set. A
        /// fresh material here has no properties at all.
        /// </summary>
        public bool HasProperty(int nameID)
        {
            return bag.values.ContainsKey(nameID);
        }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            keywords.Remove(keyword);
        }

        // Nothing is drawn; the shaders here have the one pass.
        public bool SetPass(int pass)
        {
            return pass == 0;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat is null)
            {
                throw new ArgumentNullException("mat");
            }
            bag.CopyFrom(mat.bag);
            keywords = new HashSet<string>(mat.keywords);
        }

        public void SetFloat(string name, float value)
        {
            bag.Set(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            bag.Set(nameID, value);
        }

        public float GetFloat(string name)
        {
            return bag.GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            return bag.GetFloat(nameID);
        }

        public void SetInt(string name, int value)
        {
            bag.Set(Shader.PropertyToID(name), (float)value);
        }

        public void SetInt(int nameID, int value)
        {
            bag.Set(nameID, (float)value);
        }

        public int GetInt(string name)
        {
            return (int)bag.GetFloat(Shader.PropertyToID(name));
        }

        public int GetInt(int nameID)
        {
            return (int)bag.GetFloat(nameID);
        }

        public void SetColor(string name, Color value)
        {
            bag.Set(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            bag.Set(nameID, value);
        }

        public Color GetColor(string name)
        {
            return bag.GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            return bag.GetColor(nameID);
        }

        public void SetVector(string name, Vector4 value)
        {
            bag.Set(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            bag.Set(nameID, value);
        }

        public Vector4 GetVector(string name)
        {
            return bag.GetVector(Shader.PropertyToID(name));
        }

        public Vector4 GetVector(int nameID)
        {
            return bag.GetVector(nameID);
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            bag.Set(nameID, value);
        }

        public Texture GetTexture(string name)
        {
            return GetTexture(Shader.PropertyToID(name));
        }

        public Texture GetTexture(int nameID)
        {
            var t = bag.Get<Texture>(nameID);
            return t ? t : null;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            var st = ScaleOffset(name);
            bag.Set(Shader.PropertyToID(name + "_ST"), new Vector4(value.x, value.y, st.z, st.w));
        }

        Vector4 ScaleOffset(string name)
        {
            object v;
            return bag.values.TryGetValue(Shader.PropertyToID(name + "_ST"), out v) && v is Vector4 st ? st : new Vector4(1f, 1f, 0f, 0f);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyBag bag = new PropertyBag();

        public void Clear()
        {
            bag.values.Clear();
        }

        public void SetFloat(string name, float value)
        {
            bag.Set(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            bag.Set(nameID, value);
        }

        public float GetFloat(int nameID)
        {
            return bag.GetFloat(nameID);
        }

        public void SetColor(int nameID, Color value)
        {
            bag.Set(nameID, value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            bag.Set(nameID, value);
        }

        public Vector4 GetVector(int nameID)
        {
            return bag.GetVector(nameID);
        }

        public void SetTexture(int nameID, Texture value)
        {
            bag.Set(nameID, value);
        }

        public Texture GetTexture(int nameID)
        {
            var t = bag.Get<Texture>(nameID);
            return t ? t : null;
        }
    }
}
