// Part of the Unity engine stand-in: replaces UnityEngine.Renderer and its family, TextMesh, Light, ParticleSystem, Cloth, LODGroup and Canvas (state only; nothing is drawn).
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2
    }
}

namespace UnityEngine
{
    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    // Renderer.material hands out this renderer's own copies, made on first access, as Unity does.
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool[] m_Owned = new bool[0];
        MaterialPropertyBlock m_Block;
        internal bool m_Enabled = true;

        internal override void AfterClone(Object original)
        {
            m_Owned = new bool[m_Materials.Length];
            var block = ((Renderer)original).m_Block;
            m_Block = null;
            if (block != null)
            {
                SetPropertyBlock(block);
            }
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 && m_Materials[0] ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                    m_Owned = new bool[1];
                }
                m_Materials[0] = value;
                m_Owned[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_Owned = new bool[m_Materials.Length];
            }
        }

        public Material material
        {
            get { return m_Materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        Material Own(int i)
        {
            var m = m_Materials[i];
            if (!m)
            {
                return null;
            }
            if (!m_Owned[i])
            {
                var copy = new Material(m);
                copy.name = m.name + " (Instance)";
                m_Materials[i] = copy;
                m_Owned[i] = true;
            }
            return m_Materials[i];
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_Block = null;
                return;
            }
            m_Block = new MaterialPropertyBlock();
            m_Block.bag.CopyFrom(properties.bag);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null)
            {
                throw new ArgumentNullException("dest");
            }
            dest.Clear();
            if (m_Block != null)
            {
                dest.bag.CopyFrom(m_Block.bag);
            }
        }

        // The local bounds of what the renderer shows (none: a point at the pivot).
        internal virtual Bounds LocalBounds(out bool any)
        {
            any = false;
            return default(Bounds);
        }

        // The world axis-aligned box around the local bounds.
        public Bounds bounds
        {
            get
            {
                bool any;
                var local = LocalBounds(out any);
                if (!any)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return TransformBounds(local, transform.localToWorldMatrix);
            }
        }

        internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
        {
            var center = m.MultiplyPoint3x4(b.center);
            var e = b.extents;
            var extents = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(center, extents * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds(out bool any)
        {
            var filter = m_GameObject.GetComponent<MeshFilter>();
            var mesh = filter ? filter.sharedMesh : null;
            any = mesh;
            return any ? mesh.bounds : default(Bounds);
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh m_Mesh;
        Transform[] m_Bones = new Transform[0];

        public Mesh sharedMesh
        {
            get { return m_Mesh ? m_Mesh : null; }
            set { m_Mesh = value; }
        }

        public Transform[] bones
        {
            get { return (Transform[])m_Bones.Clone(); }
            set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        public Transform rootBone { get; set; }

        public SkinQuality quality { get; set; }

        public bool updateWhenOffscreen { get; set; }

        internal override Bounds LocalBounds(out bool any)
        {
            any = m_Mesh;
            return any ? m_Mesh.bounds : default(Bounds);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        internal override Bounds LocalBounds(out bool any)
        {
            any = sprite;
            return any ? sprite.bounds : default(Bounds);
        }
    }

    /// <summary>
    /// Keeps no positions, width or other line settings, so its bounds come from the base Renderer:
    /// a zero-size box at the transform's position. Unity's LineRenderer holds a list of positions
    /// (positionCount, SetPosition) and its bounds enclose them.
    /// </summary>
    public sealed class LineRenderer : Renderer
    {
    }

    /// <summary>
    /// Holds only the string; nothing is measured or drawn. Unity's TextMesh also has font,
    /// fontSize, anchor, alignment and color, none of which exist here.
    /// </summary>
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;
    }

    public sealed class ParticleSystem : Component
    {
        internal bool emissionEnabled = true;

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        // A handle on the system's emission settings, as Unity's module structs are.
        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }
    }

    public sealed class Cloth : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class LODGroup : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }
    }
}
