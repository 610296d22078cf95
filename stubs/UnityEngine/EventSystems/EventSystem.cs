// Part of the Unity engine stand-in: replaces UnityEngine.EventSystems.EventSystem with its pointer input module and graphic raycaster folded in.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Each frame (in Update) the current EventSystem reads the touches, or the mouse when there are none, raycasts the
    // pointer against the raycast-target Graphics under a Canvas, and sends the drag events as Unity's input module does:
    // OnInitializePotentialDrag on press, OnBeginDrag once the pointer moved 10 pixels, OnDrag on each move, OnEndDrag on release.
    public class EventSystem : UIBehaviour
    {
        const float DragThreshold = 10f;
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        readonly Dictionary<int, PointerEventData> m_Pointers = new Dictionary<int, PointerEventData>();

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            m_Pointers.Clear();
            base.OnDisable();
        }

        internal override void AfterClone(Object original)
        {
            base.AfterClone(original);
            m_Pointers.Clear();
        }

        internal static void ResetSystems()
        {
            s_Systems.Clear();
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            if (Input.touchCount > 0)
            {
                foreach (var t in Input.touches)
                {
                    bool released = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                    Step(t.fingerId, t.position, t.phase == TouchPhase.Began, released);
                    if (released)
                    {
                        m_Pointers.Remove(t.fingerId);
                    }
                }
            }
            else
            {
                Step(-1, Input.mousePosition, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            }
        }

        void Step(int id, Vector2 position, bool pressed, bool released)
        {
            PointerEventData p;
            if (!m_Pointers.TryGetValue(id, out p))
            {
                p = new PointerEventData(this) { pointerId = id, position = position };
                m_Pointers[id] = p;
            }
            p.delta = pressed ? Vector2.zero : position - p.position;
            p.position = position;
            if (pressed)
            {
                Camera cam;
                var hit = Raycast(position, out cam);
                p.pressPosition = position;
                p.pressEventCamera = cam;
                p.dragging = false;
                p.pointerDrag = null;
                for (var t = hit is null ? null : hit.transform; !(t is null); t = t.parent)
                {
                    if (Handlers<IDragHandler>(t.gameObject).Count > 0)
                    {
                        p.pointerDrag = t.gameObject;
                        break;
                    }
                }
                Execute<IInitializePotentialDragHandler>(p.pointerDrag, h => h.OnInitializePotentialDrag(p));
            }
            if (released)
            {
                if (p.dragging)
                {
                    Execute<IEndDragHandler>(p.pointerDrag, h => h.OnEndDrag(p));
                }
                p.dragging = false;
                p.pointerDrag = null;
                return;
            }
            if (p.pointerDrag is null || p.delta.sqrMagnitude == 0f)
            {
                return;
            }
            if (!p.dragging && (p.pressPosition - p.position).sqrMagnitude >= DragThreshold * DragThreshold)
            {
                Execute<IBeginDragHandler>(p.pointerDrag, h => h.OnBeginDrag(p));
                p.dragging = true;
            }
            if (p.dragging)
            {
                Execute<IDragHandler>(p.pointerDrag, h => h.OnDrag(p));
            }
        }

        static void Execute<T>(GameObject go, Action<T> call) where T : class
        {
            foreach (var h in Handlers<T>(go))
            {
                try
                {
                    call(h);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // The topmost raycast-target Graphic under the screen point: the last one in drawing order (roots in creation
        // order, then children in sibling order). The camera is Unity's event camera: none for an overlay canvas (screen pixels
        // are world units) or a camera canvas without camera, the canvas's worldCamera, or Camera.main for a world-space one.
        static GameObject Raycast(Vector2 screen, out Camera camera)
        {
            GameObject best = null;
            List<int> bestOrder = null;
            camera = null;
            foreach (var b in Lifecycle.behaviours.ToArray())
            {
                var g = b as UI.Graphic;
                if (g is null || !g.raycastTarget || !g.isActiveAndEnabled)
                {
                    continue;
                }
                var canvas = g.canvas;
                if (!canvas)
                {
                    continue;
                }
                var cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
                if (canvas.renderMode == RenderMode.WorldSpace && !cam)
                {
                    cam = Camera.main;
                }
                var rt = g.rectTransform;
                Vector2 local;
                if (rt is null || (canvas.renderMode == RenderMode.WorldSpace && !cam) || !ScreenToLocal(rt, screen, cam, out local) || !rt.rect.Contains(local))
                {
                    continue;
                }
                var order = DrawOrder(g.transform);
                if (bestOrder == null || Compare(order, bestOrder) > 0)
                {
                    best = g.gameObject;
                    bestOrder = order;
                    camera = cam;
                }
            }
            return best;
        }

        static List<int> DrawOrder(Transform t)
        {
            var order = new List<int>();
            for (; !(t.m_Parent is null); t = t.m_Parent)
            {
                order.Insert(0, t.m_Parent.m_Children.IndexOf(t));
            }
            order.Insert(0, GameObject.all.IndexOf(t.m_GameObject));
            return order;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Count.CompareTo(b.Count);
        }

        // Unity's RectTransformUtility.ScreenPointToLocalPointInRectangle: the ray from the camera (or, with none, along +z
        // from the screen point at z-100) meets the rect's plane; the point is returned in the rect's local space.
        internal static bool ScreenToLocal(RectTransform rect, Vector2 screen, Camera cam, out Vector2 local)
        {
            local = Vector2.zero;
            var ray = cam ? cam.ScreenPointToRay(screen) : new Ray(new Vector3(screen.x, screen.y, -100f), Vector3.forward);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter))
            {
                return false;
            }
            local = rect.InverseTransformPoint(ray.GetPoint(enter));
            return true;
        }
    }
}
