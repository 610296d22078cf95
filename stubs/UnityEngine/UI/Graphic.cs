// Part of the Unity engine stand-in: replaces UnityEngine.UI.Graphic, MaskableGraphic and Text (geometry built for real, nothing drawn).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // SetVerticesDirty/SetMaterialDirty queue the graphic; after LateUpdate the dirty ones are rebuilt as Unity's canvas
    // update does: UpdateGeometry (OnPopulateMesh into a VertexHelper) then UpdateMaterial. The result is kept in
    // renderedVertices/renderedIndices/renderedMaterial/renderedTexture (what the CanvasRenderer would draw).
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> s_Dirty = new List<Graphic>();

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        bool m_VertsDirty;
        bool m_MaterialDirty;
        internal UIVertex[] renderedVertices = new UIVertex[0];
        internal int[] renderedIndices = new int[0];
        internal Material renderedMaterial;
        internal Texture renderedTexture;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color != value)
                {
                    m_Color = value;
                    SetVerticesDirty();
                }
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // The nearest enabled Canvas among the parents.
        public Canvas canvas
        {
            get
            {
                for (var t = transform; !(t is null); t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c && c.isActiveAndEnabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public virtual Material materialForRendering
        {
            // Returns the assigned material as it is, or null when none was set; Unity's Graphic
            // falls back to its default UI material and lets IMaterialModifier components, masks
            // for instance, replace it.
            get { return m_Material; }
        }

        public virtual Texture mainTexture
        {
            get { return Texture2D.whiteTexture; }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            if (IsActive())
            {
                m_VertsDirty = true;
                Queue(this);
            }
        }

        public virtual void SetMaterialDirty()
        {
            if (IsActive())
            {
                m_MaterialDirty = true;
                Queue(this);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            s_Dirty.Remove(this);
            renderedVertices = new UIVertex[0];
            renderedIndices = new int[0];
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy)
            {
                SetVerticesDirty();
            }
        }

        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            var rt = rectTransform;
            if (!(rt is null) && rt.rect.width >= 0f && rt.rect.height >= 0f)
            {
                OnPopulateMesh(vh);
            }
            // Unity also passes the mesh through the object's IMeshModifier components, such as
            // Shadow and Outline, before it is handed on; this stub keeps OnPopulateMesh's output
            // unchanged.
            renderedVertices = vh.Vertices();
            renderedIndices = vh.Indices();
        }

        protected virtual void UpdateMaterial()
        {
            if (IsActive())
            {
                renderedMaterial = materialForRendering;
                renderedTexture = mainTexture;
            }
        }

        // The rect as one quad in the graphic's colour, uv 0..1.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect;
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        static void Queue(Graphic g)
        {
            if (!s_Dirty.Contains(g))
            {
                s_Dirty.Add(g);
            }
        }

        internal static void RebuildDirty()
        {
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var g in dirty)
            {
                if (g.destroyed || !g.IsActive())
                {
                    continue;
                }
                try
                {
                    if (g.m_VertsDirty)
                    {
                        g.UpdateGeometry();
                        g.m_VertsDirty = false;
                    }
                    if (g.m_MaterialDirty)
                    {
                        g.UpdateMaterial();
                        g.m_MaterialDirty = false;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e, g);
                }
            }
        }

        internal static void ResetRebuilds()
        {
            s_Dirty.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    // There is no font engine: a Text builds no glyph quads.
    public class Text : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
