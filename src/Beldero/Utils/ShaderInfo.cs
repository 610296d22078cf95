/*
 * Describes a shader's properties through an asset that stores, by shader name, one serialized
 * entry per property, and turns those entries into typed Property objects the first time they are
 * asked for. A static registry loads every such asset under the Resources folder "ShaderInfos/"
 * and keys it by shader name. The Property subclasses read, write and reset values on a Material
 * or a MaterialPropertyBlock by cached property id. Toggle and keyword-enum properties also switch
 * shader keywords on materials. The Material extension methods at the end find the asset for a
 * material's shader and route bool and enum access through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Enumerating the asset yields the typed properties in the order of the serialized entries.
    /// </summary>
    public class ShaderInfo : ScriptableObject, IEnumerable<ShaderInfo.Property>
    {
        [SerializeField]
        private string shader_name;
        /// <summary>
        /// Cache for the shader looked up by shader_name; it is not serialized.
        /// </summary>
        private Shader _shader;

        /// <summary>
        /// Raw entries as serialized in the asset; LoadProperties turns each into one Property.
        /// </summary>
        [SerializeField]
        private PropertyInfo[] prop_infos;
        /// <summary>
        /// The list and the dictionary are filled together by LoadProperties, so a null check on
        /// either one triggers a full load.
        /// </summary>
        private List<Property> properties_list;
        private Dictionary<int, Property> properties_dict;

        public const string ResourcesPath = "ShaderInfos/";
        public string ShaderName { get { return shader_name; } private set { shader_name = value; } }
        public Shader shader
        {
            // Unity's overloaded == treats a destroyed shader as null too, so a stale reference
            // leads to a new Shader.Find.
            get { if (_shader == null) _shader = Shader.Find(shader_name); 
                  return _shader; 
                }
        }
        /// <summary>
        /// Converts the name to Unity's property id, so a lookup by name and a lookup by id reach
        /// the same dictionary entry.
        /// </summary>
        public Property this[string name] { get { return this[Shader.PropertyToID(name)]; } }
        public Property this[int nameID]
        {
            get
            {
                if (properties_dict == null)
                {
                    LoadProperties();
                }
                Property property;
                // An unknown id gives null rather than throwing; callers must check the result.
                return properties_dict.TryGetValue(nameID, out property) ? property : null;
            }
        }

        public IEnumerator<Property> GetEnumerator()
        {
            if (properties_list == null)
            {
                LoadProperties();
            }
            return properties_list.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Builds one typed Property per serialized entry, chosen by its context, and stores it
        /// both in order and by property id.
        /// </summary>
        private void LoadProperties()
        {
            properties_list = new List<Property>();
            properties_dict = new Dictionary<int, Property>();
            for (int i = 0; i < prop_infos.Length; i++)
            {
                var info = prop_infos[i];
                var name = info.name;
                var desc = info.description;
                var value = info.value;
                var meta = info.meta;
                var val_type = info.valueType;
                var context = info.context;
                var flags = info.flags;
                Property p = null;
                // Float, Range and PowerSlider all become FloatProperty, and Enum and KeywordEnum
                // both become EnumProperty; the subclass then reads the meta string according to
                // the context.
                switch (info.context)
                {
                    case Context.Int:
                        p = new IntProperty(name, desc, value, meta, val_type, context, flags);
                        break;
                    case Context.Float:
                    case Context.Range:
                    case Context.PowerSlider:
                        p = new FloatProperty(name, desc, value, meta, val_type, context, flags);
                        break;
                    case Context.Vector:
                        p = new VectorProperty(name, desc, value, meta, val_type, context, flags);
                        break;
                    case Context.Color:
                        p = new ColorProperty(name, desc, value, meta, val_type, context, flags);
                        break;
                    case Context.Toggle:
                        p = new BoolProperty(name, desc, value, meta, val_type, context, flags);
                        break;
                    case Context.Enum:
                    case Context.KeywordEnum:
                        p = new EnumProperty(name, desc, value, meta, val_type, context, flags);
                        break;
                    // Every texture context (Tex2D, Tex3D, TexCube, TexRect, TexAny, TexUnknown)
                    // falls through to here.
                    default:
                        p = new TextureProperty(name, desc, value, meta, val_type, context, flags);
                        break;
                }
                properties_list.Add(p);
                // If two entries share a name, the list keeps both but the dictionary keeps only
                // the later one.
                properties_dict[Shader.PropertyToID(p.name)] = p;
            }
            if (!Application.isEditor) prop_infos = null; // clear old infos outside the editor
        }

        /// <summary>
        /// A null ShaderInfo converts to a null Shader.
        /// </summary>
        public static explicit operator Shader(ShaderInfo shader_info)
        {
            return (shader_info != null) ? shader_info.shader : null;
        }

        public static explicit operator ShaderInfo(Shader shader)
        {
            // Uses Unity's bool conversion, so a destroyed shader also gives null. Otherwise the
            // result is null when no registered asset matches the shader's name.
            return shader ? ShaderInfo.Find(shader.name) : null;
        }

        #region Static Stuff
        public static string LastUpdated { get; private set; }

        static Dictionary<string, ShaderInfo> _shader_infos = null;
        /// <summary>
        /// Loads the registry lazily the first time any static member touches it.
        /// </summary>
        static Dictionary<string, ShaderInfo> shader_infos
        {
            get
            {
                if (_shader_infos == null)
                {
                    LoadShaderInfos();
                }
                return _shader_infos;
            }
        }

        /// <summary>
        /// Rebuilds the registry from scratch. An asset whose shader cannot be found at load time
        /// is left out, and when two assets name the same shader the one loaded later replaces the
        /// earlier.
        /// </summary>
        static void LoadShaderInfos()
        {
            _shader_infos = new Dictionary<string, ShaderInfo>();
            var shader_infos = Resources.LoadAll<ShaderInfo>(ResourcesPath);
            foreach (var info in shader_infos)
            {
                if (Shader.Find(info.ShaderName))
                {
                    _shader_infos[info.ShaderName] = info;
                }
            }
        }

        /// <summary>
        /// Call this after shaders or assets change, so that assets skipped earlier, or ones added
        /// since, are picked up; the old dictionary is replaced, not merged.
        /// </summary>
        public static void Refresh()
        {
            LoadShaderInfos();
        }

        public static ShaderInfo Find(string name)
        {
            ShaderInfo info;
            // Only shaders that were found when the registry was built can be returned here;
            // anything else gives null.
            return (shader_infos.TryGetValue(name, out info)) ? info : null;
        }

        /// <summary>
        /// Being an iterator, this touches the registry only when enumeration starts, not when All
        /// is called.
        /// </summary>
        public static IEnumerable<ShaderInfo> All()
        {
            foreach (var info in shader_infos.Values)
                yield return info;
        }

        public static int Count { get { return shader_infos.Count; } }
        #endregion

        [Serializable]
        class PropertyInfo
        {
            public string name;
            public string description;
            public string value;
            public string meta;
            public ValueType valueType;
            public Context context;
            public Flags flags;
        }

        /// <summary>
        /// Common metadata for one shader property. id is Unity's property id for name and is what
        /// every Get, Set and Reset uses.
        /// </summary>
        public abstract class Property
        {
            protected Property() { }

            public int id { get; protected set; }
            public string name { get; protected set; }
            public string description { get; protected set; }
            /// <summary>
            /// Holds the raw meta string only for contexts that do not parse it into other members.
            /// </summary>
            public string drawer { get; protected set; }
            public ValueType valueType { get; protected set; }
            public Context context { get; protected set; }
            public Flags flags { get; protected set; }
        }


        public class IntProperty : Property
        {
            public IntProperty(string n, string d, string v, string m,
                                ValueType t, Context c, Flags f)
            {
                name = n; description = d;
                valueType = t; context = c; flags = f;

                id = Shader.PropertyToID(n);
                // The default comes from the serialized value string; Reset writes it back.
                value = StringUtils.ParseInt(v);
                if (context == Context.Int)
                {
                    drawer = m;
                }
            }

            public int value { get; private set; }

            public int Get(Material mat) { return mat.GetInt(id); }
            public void Set(Material mat, int v) { mat.SetInt(id, v); }
            public void Reset(Material mat) { mat.SetInt(id, value); }

            /// <summary>
            /// A property block stores ints as floats, so this casts back and truncates toward
            /// zero.
            /// </summary>
            public int Get(MaterialPropertyBlock block) { return (int)block.GetFloat(id); }
            public void Set(MaterialPropertyBlock block, int v) { block.SetFloat(id, v); }
            public void Reset(MaterialPropertyBlock block) { block.SetFloat(id, value); }
        }

        /// <summary>
        /// Serves plain floats as well as Range and PowerSlider properties, which also carry limits
        /// and an exponent.
        /// </summary>
        public class FloatProperty : Property
        {
            public FloatProperty(string n, string d, string v, string m, ValueType t, Context c, Flags f)
            {
                name = n; description = d;
                valueType = t; context = c; flags = f;

                id = Shader.PropertyToID(n);
                value = StringUtils.ParseFloat(v);

                // With no meta string the limits stay at the full float range and power at 1.
                min = float.MinValue;
                max = float.MaxValue;
                power = 1f;

                if (context == Context.Float)
                {
                    drawer = m;
                }
                else if (!string.IsNullOrEmpty(m))
                {
                    // For Range and PowerSlider the meta reads "min,max[,power]", and missing
                    // parts keep their presets: "0,1" gives min 0, max 1, power 1, while "0,10,3"
                    // also sets power to 3.
                    var values = m.Split(',');
                    if (values.Length > 0) min = StringUtils.ParseFloat(values[0], min);
                    if (values.Length > 1) max = StringUtils.ParseFloat(values[1], max);
                    if (values.Length > 2) power = StringUtils.ParseFloat(values[2], power);
                }
            }

            public float value { get; private set; }
            public float min { get; private set; }
            public float max { get; private set; }
            public float power { get; private set; }

            /// <summary>
            /// Only Range and PowerSlider values are clamped; for instance, with min 0 and max 1,
            /// Set(mat, 1.5f) writes 1. Plain floats pass through unchanged.
            /// </summary>
            float Clamp(float v)
            {
                if (context == Context.Range || context == Context.PowerSlider)
                {
                    return Mathf.Clamp(v, this.min, this.max);
                }
                else
                {
                    return v;
                }
            }

            public float Get(Material mat) { return mat.GetFloat(id); }
            public void Set(Material mat, float v) { mat.SetFloat(id, Clamp(v)); }
            /// <summary>
            /// Reset writes the stored default directly, without clamping it.
            /// </summary>
            public void Reset(Material mat) { mat.SetFloat(id, value); }

            public float Get(MaterialPropertyBlock block) { return block.GetFloat(id); }
            public void Set(MaterialPropertyBlock block, float v) { block.SetFloat(id, Clamp(v)); }
            public void Reset(MaterialPropertyBlock block) { block.SetFloat(id, value); }
        }
        public class VectorProperty : Property
        {
            public VectorProperty(string n, string d, string v, string m,
                                ValueType t, Context c, Flags f)
            {
                name = n; description = d;
                valueType = t; context = c; flags = f;

                id = Shader.PropertyToID(n);
                // Default is (0,0,0,1) when no value string is given. Parts are taken in order and
                // parts past the fourth are ignored, so "1,2" gives (1,2,0,1).
                value = new Vector4(0, 0, 0, 1);
                if (!string.IsNullOrEmpty(v))
                {
                    var values = v.Split(',');
                    Vector4 vec = value;
                    if (values.Length > 0) vec.x = StringUtils.ParseFloat(values[0], 0.0f);
                    if (values.Length > 1) vec.y = StringUtils.ParseFloat(values[1], 0.0f);
                    if (values.Length > 2) vec.z = StringUtils.ParseFloat(values[2], 0.0f);
                    if (values.Length > 3) vec.w = StringUtils.ParseFloat(values[3], 0.0f);
                    value = vec;
                }

                if (context == Context.Vector)
                {
                    drawer = m;
                }
            }

            public Vector4 value { get; private set; }
            
            public Vector4 Get(Material mat) { return mat.GetVector(id); }
            public void Set(Material mat, Vector4 v) { mat.SetVector(id, v); }
            public void Reset(Material mat) { mat.SetVector(id, value); }

            public Vector4 Get(MaterialPropertyBlock block) { return block.GetVector(id); }
            public void Set(MaterialPropertyBlock block, Vector4 v) { block.SetVector(id, v); }
            public void Reset(MaterialPropertyBlock block) { block.SetVector(id, value); }
        }

        public class ColorProperty : Property
        {
            public ColorProperty(string n, string d, string v, string m,
                                ValueType t, Context c, Flags f)
            {
                name = n; description = d;
                valueType = t; context = c; flags = f;

                id = Shader.PropertyToID(n);
                // Same parsing as VectorProperty, mapped to r,g,b,a with alpha defaulting to 1:
                // "1,0.5" gives (1,0.5,0,1).
                value = new Color(0, 0, 0, 1);
                if (!string.IsNullOrEmpty(v))
                {
                    var values = v.Split(',');
                    Color vec = value;
                    if (values.Length > 0) vec.r = StringUtils.ParseFloat(values[0], 0.0f);
                    if (values.Length > 1) vec.g = StringUtils.ParseFloat(values[1], 0.0f);
                    if (values.Length > 2) vec.b = StringUtils.ParseFloat(values[2], 0.0f);
                    if (values.Length > 3) vec.a = StringUtils.ParseFloat(values[3], 0.0f);
                    value = vec;
                }

                if (context == Context.Color)
                {
                    drawer = m;
                }
            }

            public Color value { get; private set; }
            
            public Color Get(Material mat) { return mat.GetColor(id); }
            public void Set(Material mat, Color v) { mat.SetColor(id, v); }
            public void Reset(Material mat) { mat.SetColor(id, value); }

            /// <summary>
            /// Reads the block's stored vector, and in a linear color space project converts it
            /// with .gamma before returning it. The Material overload returns GetColor unchanged.
            /// </summary>
            public Color Get(MaterialPropertyBlock block) { Color c = block.GetVector(id); return QualitySettings.activeColorSpace == ColorSpace.Linear ? c.gamma : c; }
            public void Set(MaterialPropertyBlock block, Color v) { block.SetColor(id, v); }
            public void Reset(MaterialPropertyBlock block) { block.SetColor(id, value); }
        }

        public class TextureProperty : Property
        {
            public TextureProperty(string n, string d, string v, string m,
                                ValueType t, Context c, Flags f)
            {
                name = n; description = d;
                valueType = t; context = c; flags = f;

                id = Shader.PropertyToID(n);
                // For textures the value is only the default string from the asset; Reset clears
                // the slot to null rather than loading anything.
                value = v;

                drawer = m;
            }

            public string value { get; private set; }

            public Texture Get(Material mat) { return mat.GetTexture(id); }
            public void Set(Material mat, Texture v) { mat.SetTexture(id, v); }
            public void Reset(Material mat) { mat.SetTexture(id, null); }

            public Texture Get(MaterialPropertyBlock block) { return block.GetTexture(id); }
            public void Set(MaterialPropertyBlock block, Texture v) { block.SetTexture(id, v); }
            public void Reset(MaterialPropertyBlock block) { block.SetTexture(id, null); }
        }

        public class BoolProperty : Property
        {
            public BoolProperty(string n, string d, string v, string m,
                                ValueType t, Context c, Flags f)
            {
                name = n; description = d;
                valueType = t; context = c; flags = f;

                id = Shader.PropertyToID(n);
                // Any parsed value above 0.001 counts as on, which leaves room for float noise
                // around 0.
                value = StringUtils.ParseFloat(v) > 0.001f;

                // With no meta the keyword is derived from the property name: "_Glow" gives
                // "_GLOW_ON".
                keyword = !string.IsNullOrEmpty(m) ? m : name.ToUpper() + "_ON";
            }

            public bool value { get; private set; }

            public string keyword { get; private set; }
            void SetKeyword(Material mat, bool v)
            {
                if (v) mat.EnableKeyword(this.keyword);
                else mat.DisableKeyword(this.keyword);
            }

            public bool Get(Material mat) { return mat.GetFloat(id) > 0.001f; }
            /// <summary>
            /// Writes 1 or 0 to the float and then enables or disables the keyword, so the stored
            /// value and the shader variant stay in step.
            /// </summary>
            public void Set(Material mat, bool v) { mat.SetFloat(id, v ? 1 : 0); SetKeyword(mat, v); }
            public void Reset(Material mat) { mat.SetFloat(id, value ? 1 : 0); SetKeyword(mat, value); }

            public bool Get(MaterialPropertyBlock block) { return block.GetFloat(id) > 0.001f; }
            /// <summary>
            /// The block overloads change only the float and never touch the keyword; only the
            /// Material overloads switch keywords.
            /// </summary>
            public void Set(MaterialPropertyBlock block, bool v) { block.SetFloat(id, v ? 1 : 0); }
            public void Reset(MaterialPropertyBlock block) { block.SetFloat(id, value ? 1 : 0); }
        }

        /// <summary>
        /// One selectable option of an EnumProperty. keyword is set only for KeywordEnum items.
        /// </summary>
        public struct EnumItem
        {
            public string name;
            public string keyword;
            public int value;
        }

        public class EnumProperty : Property
        {
            public EnumProperty(string n, string d, string v, string m,
                                ValueType t, Context c, Flags f)
            {
                name = n; description = d;
                valueType = t; context = c; flags = f;

                id = Shader.PropertyToID(n);
                value = (int)StringUtils.ParseFloat(v);

                // The meta string holds either an enum type name, name/value pairs, or keyword
                // names, depending on the context.
                var parts = m.Split(',');
                var items = new List<EnumItem>();
                if (context == Context.Enum)
                {
                    // A single part is taken as the name of a C# enum type. Its fields become
                    // items sorted by numeric value; if no such type is found, the item list stays
                    // empty.
                    if (parts.Length < 2)
                    {
                        var etype = ReflectionUtils.FindType(parts[0], (wt) => wt.IsEnum);
                        if (etype != null)
                        {
                            var kvs = new List<KeyValuePair<string, int>>(ReflectionUtils.IterEnumFields(etype));
							kvs.Sort((kvA, kvB) => kvA.Value.CompareTo(kvB.Value));
                            foreach (var kv in kvs) items.Add(new EnumItem { name = kv.Key, value = kv.Value });
                        }
                    }
                    else
                    {
                        // Pairs are read as name,value, and an odd trailing part is dropped:
                        // "Off,0,On,1,X" gives Off=0 and On=1.
                        int len = parts.Length - (parts.Length % 2);
                        for (int i = 0; i < len; i += 2)
                        {
                            items.Add(new EnumItem {
                                name = parts[i],
                                value = (int)StringUtils.ParseFloat(parts[i + 1]),
                            });
                        }
                    }
                }
                else
                {
                    // KeywordEnum items are numbered by position, and each keyword is NAME_PART in
                    // upper case: for property "_Mode" with "Fast,Slow", Fast=0 has keyword
                    // "_MODE_FAST" and Slow=1 has "_MODE_SLOW".
                    var keyword_prefix = name.ToUpper() + "_";
                    for (int i = 0; i < parts.Length; i++)
                        items.Add(new EnumItem {
                            name = parts[i],
                            value = i,
                            keyword = keyword_prefix + parts[i].ToUpper()
                        });
                }
                // valueName is the first item whose value matches the default, and stays null if
                // none does.
                for (int i = 0; i < items.Count; i++)
                {
                    if (value == items[i].value)
                    {
                        valueName = items[i].name;
                        break;
                    }
                }
                // Exposed read-only so callers cannot change the options after construction.
                this.items = items.AsReadOnly();
            }

            public int value { get; private set; }
            public string valueName { get; private set; }

            public IList<EnumItem> items { get; private set; }
            /// <summary>
            /// Returns the first item with this name, or -1 when no item has it.
            /// </summary>
            public int this[string item_name]
            {
                get
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        var item = items[i];
                        if (item.name == item_name) return item.value;
                    }
                    return -1;
                }
            }
            /// <summary>
            /// Returns the first item with this value, or null when no item has it.
            /// </summary>
            public string this[int item_value]
            {
                get
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        var item = items[i];
                        if (item.value == item_value) return item.name;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Only KeywordEnum switches keywords: it enables the matching item's keyword and
            /// disables all the others. A value no item has, such as -1, therefore disables every
            /// keyword.
            /// </summary>
            void SetKeyword(Material mat, int v)
            {
                if (context != Context.KeywordEnum) return;

                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item.value == v) mat.EnableKeyword(item.keyword);
                    else mat.DisableKeyword(item.keyword);
                }
            }

            public int Get(Material mat) { return (int)mat.GetFloat(id); }
            public void Set(Material mat, int v) { mat.SetFloat(id, v); SetKeyword(mat, v); }
            public void Reset(Material mat) { mat.SetFloat(id, value); SetKeyword(mat, value); }

            public int Get(MaterialPropertyBlock block) { return (int)block.GetFloat(id); }
            public void Set(MaterialPropertyBlock block, int v) { block.SetFloat(id, v); }
            public void Reset(MaterialPropertyBlock block) { block.SetFloat(id, value); }

            /// <summary>
            /// Truncates the stored float to int and maps it to an item name, giving null if no
            /// item matches.
            /// </summary>
            public string GetName(Material mat) { return this[(int)mat.GetFloat(id)]; }
            public void SetName(Material mat, string n)
            {
                // An unknown name resolves to -1, which is written as the value as well.
                var v = this[n];
                mat.SetFloat(id, v);
                SetKeyword(mat, v);
            }

            public string GetName(MaterialPropertyBlock block) { return this[(int)block.GetFloat(id)]; }
            public void SetName(MaterialPropertyBlock block, string n)
            {
                var v = this[n];
                // As with the other block overloads, no keywords are changed here.
                block.SetFloat(id, v);
            }
        }

        /// <summary>
        /// Kind of property. It decides which Property subclass LoadProperties builds and how the
        /// meta string is read.
        /// </summary>
        public enum Context
        {
            Float,
            Int,
            Toggle,
            Enum,
            KeywordEnum,
            Range,
            PowerSlider,
            Vector,
            Color,
            Tex2D,
            Tex3D,
            TexCube,
            TexRect,
            TexAny,
            TexUnknown,
        }

        public enum ValueType
        {
            Float,
            Int,
            Vector,
            Color,
            Matrix,
            Texture,
        }

        /// <summary>
        /// Single-bit values so that several can be combined in one field.
        /// </summary>
        public enum Flags
        {
            None = 0,
            Hidden = 1 << 0,
            PerRenderer = 1 << 1,
            NoScaleOffset = 1 << 2,
            NormalMap = 1 << 3,
            HDR = 1 << 4,
            Gamma = 1 << 5,
        }
    }

    
    /// <summary>
    /// Lets code work with a material's toggle and enum properties by name or id without handling
    /// ShaderInfo directly. Each call looks up the registered asset by the material's current
    /// shader name.
    /// </summary>
    static class ShaderInfo_MaterialExtensions
    {
        /// <summary>
        /// The string overloads convert the name to a property id and then call the id-based
        /// overloads below.
        /// </summary>
        public static bool GetBool(this Material mat, string name) { return mat.GetBool(Shader.PropertyToID(name)); }
        public static void SetBool(this Material mat, string name, bool value) { mat.SetBool(Shader.PropertyToID(name), value); }
        public static bool GetBool(this Material mat, int nameID)
        {
            // A missing shader, an unregistered shader, or a property that is not a toggle all
            // give false, so false alone does not tell "off" apart from "not found".
            if (!mat.shader) return false;
            var shader_info = ShaderInfo.Find(mat.shader.name);
            if (shader_info == null) return false;
            var prop = shader_info[nameID] as ShaderInfo.BoolProperty;
            if (prop == null) return false;
            return prop.Get(mat);
        }
        public static void SetBool(this Material mat, int nameID, bool value)
        {
            // Setters do nothing when the shader, its asset or a matching property is missing; a
            // property of another type is also ignored.
            if (!mat.shader) return;
            var shader_info = ShaderInfo.Find(mat.shader.name);
            if (shader_info == null) return;
            var prop = shader_info[nameID] as ShaderInfo.BoolProperty;
            if (prop == null) return;
            prop.Set(mat, value);
        }

        public static int GetEnum(this Material mat, string name) { return mat.GetEnum(Shader.PropertyToID(name)); }
        public static void SetEnum(this Material mat, string name, int value) { mat.SetEnum(Shader.PropertyToID(name), value); }
        public static int GetEnum(this Material mat, int nameID)
        {
            // -1 is the "not found" result here, and it can be confused with an option whose value
            // is -1.
            if (!mat.shader) return -1;
            var shader_info = ShaderInfo.Find(mat.shader.name);
            if (shader_info == null) return -1;
            var prop = shader_info[nameID] as ShaderInfo.EnumProperty;
            if (prop == null) return -1;
            return prop.Get(mat);
        }
        public static void SetEnum(this Material mat, int nameID, int value)
        {
            if (!mat.shader) return;
            var shader_info = ShaderInfo.Find(mat.shader.name);
            if (shader_info == null) return;
            var prop = shader_info[nameID] as ShaderInfo.EnumProperty;
            if (prop == null) return;
            // Goes through EnumProperty.Set, so for a KeywordEnum the material's keywords are
            // updated to match the new value.
            prop.Set(mat, value);
        }

        public static string GetEnumName(this Material mat, string name) { return mat.GetEnumName(Shader.PropertyToID(name)); }
        public static void SetEnumName(this Material mat, string name, string value) { mat.SetEnumName(Shader.PropertyToID(name), value); }
        public static string GetEnumName(this Material mat, int nameID)
        {
            // Returns null when the shader, its asset or the property is missing, or when the
            // stored value matches no option.
            if (!mat.shader) return null;
            var shader_info = ShaderInfo.Find(mat.shader.name);
            if (shader_info == null) return null;
            var prop = shader_info[nameID] as ShaderInfo.EnumProperty;
            if (prop == null) return null;
            return prop.GetName(mat);
        }
        public static void SetEnumName(this Material mat, int nameID, string value)
        {
            if (!mat.shader) return;
            var shader_info = ShaderInfo.Find(mat.shader.name);
            if (shader_info == null) return;
            var prop = shader_info[nameID] as ShaderInfo.EnumProperty;
            if (prop == null) return;
            // An unknown option name is written as -1 by EnumProperty.SetName.
            prop.SetName(mat, value);
        }
    }
}
