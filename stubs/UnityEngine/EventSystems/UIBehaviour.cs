// Part of the Unity engine stand-in: replaces UnityEngine.EventSystems.UIBehaviour (the uGUI base with virtual lifecycle messages).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // The core sends each message to the most derived declaration, so an override is called once, through the virtual.
    public abstract class UIBehaviour : MonoBehaviour
    {
        internal Vector2 m_LastRectSize;
        internal bool m_RectSeen;

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        // Sent by the UI frame step when the RectTransform's rect size changed since the last frame.
        protected virtual void OnRectTransformDimensionsChange()
        {
        }

        internal override void AfterClone(Object original)
        {
            m_RectSeen = false;
        }

        // Unity's canvas update, run after LateUpdate: rect size changes are sent, then dirty graphics are rebuilt.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookFrame()
        {
            Frame.AfterLateUpdate += CanvasUpdate;
            Frame.ResetState += UI.Graphic.ResetRebuilds;
            Frame.ResetState += EventSystem.ResetSystems;
        }

        static void CanvasUpdate()
        {
            foreach (var b in Lifecycle.behaviours.ToArray())
            {
                var ui = b as UIBehaviour;
                var rt = ui is null ? null : ui.transform as RectTransform;
                if (rt is null || !ui.isActiveAndEnabled)
                {
                    continue;
                }
                var size = rt.rect.size;
                bool changed = ui.m_RectSeen && size != ui.m_LastRectSize;
                ui.m_RectSeen = true;
                ui.m_LastRectSize = size;
                if (changed)
                {
                    Messages.SendNoArg(ui, "OnRectTransformDimensionsChange");
                }
            }
            UI.Graphic.RebuildDirty();
        }

        // Unity's ExecuteEvents: the enabled components of a GameObject that implement a handler interface.
        internal static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            if (go is null || go.destroyed || !go.activeInHierarchy)
            {
                return list;
            }
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    list.Add(h);
                }
            }
            return list;
        }
    }
}
