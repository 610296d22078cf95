// Part of the Unity engine stand-in: replaces UnityEngine.UI.ScrollRect (drag, elastic/clamped bounds, inertia).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Positions are the content's anchoredPosition; bounds are the view rect and the content rect in the view's local space.
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;

        Vector2 m_Velocity;
        bool m_Dragging;
        Vector2 m_PointerStartLocalCursor;
        Vector2 m_ContentStartPosition;
        Vector2 m_PrevPosition;
        Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        // The visible area; the ScrollRect's own rect when not set.
        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public float elasticity
        {
            get { return m_Elasticity; }
            set { m_Elasticity = value; }
        }

        public bool inertia
        {
            get { return m_Inertia; }
            set { m_Inertia = value; }
        }

        public float decelerationRate
        {
            get { return m_DecelerationRate; }
            set { m_DecelerationRate = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        protected RectTransform viewRect
        {
            get { return m_Viewport ? m_Viewport : transform as RectTransform; }
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        internal override void AfterClone(Object original)
        {
            base.AfterClone(original);
            m_Dragging = false;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Velocity = Vector2.zero;
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !m_Content)
            {
                return;
            }
            UpdateBounds();
            m_PointerStartLocalCursor = Vector2.zero;
            EventSystem.ScreenToLocal(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_Dragging = false;
            }
        }

        // The content follows the pointer from where the drag began; past the bounds an elastic one gives way less and less.
        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 localCursor;
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || !m_Content
                || !EventSystem.ScreenToLocal(viewRect, eventData.position, eventData.pressEventCamera, out localCursor))
            {
                return;
            }
            UpdateBounds();
            var position = m_ContentStartPosition + (localCursor - m_PointerStartLocalCursor);
            var offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                if (offset.x != 0f)
                {
                    position.x -= RubberDelta(offset.x, m_ViewMax.x - m_ViewMin.x);
                }
                if (offset.y != 0f)
                {
                    position.y -= RubberDelta(offset.y, m_ViewMax.y - m_ViewMin.y);
                }
            }
            SetContentAnchoredPosition(position);
        }

        // After a drag the content glides (inertia, slowed by decelerationRate per second) and an elastic one springs back.
        protected virtual void LateUpdate()
        {
            if (!m_Content)
            {
                return;
            }
            // Unity's LateUpdate first forces a pending canvas layout rebuild before reading the
            // bounds; this stub reads the rects as they stand.
            UpdateBounds();
            float dt = Time.unscaledDeltaTime;
            var offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero) && dt > 0f)
            {
                var position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        float speed = m_Velocity[axis];
                        // Unity triples this smooth time while the scroll wheel is scrolling; the
                        // stub takes no scroll-wheel input, so m_Elasticity is used as is.
                        position[axis] = SmoothDamp(position[axis], position[axis] + offset[axis], ref speed, m_Elasticity, dt);
                        m_Velocity[axis] = Mathf.Abs(speed) < 1f ? 0f : speed;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(m_Velocity[axis]) < 1f)
                        {
                            m_Velocity[axis] = 0f;
                        }
                        position[axis] += m_Velocity[axis] * dt;
                    }
                    else
                    {
                        m_Velocity[axis] = 0f;
                    }
                }
                if (m_MovementType == MovementType.Clamped)
                {
                    position += CalculateOffset(position - m_Content.anchoredPosition);
                }
                SetContentAnchoredPosition(position);
            }
            if (m_Dragging && m_Inertia && dt > 0f)
            {
                var newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / dt;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, dt * 10f);
            }
            // Unity's LateUpdate also updates the scrollbars here and raises onValueChanged when
            // the position or bounds change; this stub only records the position for the next
            // velocity estimate.
            m_PrevPosition = m_Content.anchoredPosition;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            var current = m_Content.anchoredPosition;
            if (!m_Horizontal)
            {
                position.x = current.x;
            }
            if (!m_Vertical)
            {
                position.y = current.y;
            }
            if (position != current)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        void UpdateBounds()
        {
            var view = viewRect.rect;
            m_ViewMin = view.min;
            m_ViewMax = view.max;
            if (!m_Content)
            {
                m_ContentMin = m_ContentMax = Vector2.zero;
                return;
            }
            var r = m_Content.rect;
            var toView = viewRect.worldToLocalMatrix * m_Content.localToWorldMatrix;
            m_ContentMin = new Vector2(float.MaxValue, float.MaxValue);
            m_ContentMax = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in new[] { r.min, new Vector2(r.xMin, r.yMax), r.max, new Vector2(r.xMax, r.yMin) })
            {
                Vector2 p = toView.MultiplyPoint3x4(corner);
                m_ContentMin = Vector2.Min(m_ContentMin, p);
                m_ContentMax = Vector2.Max(m_ContentMax, p);
            }
            // Content smaller than the view is treated as view-sized, placed by its pivot.
            var pivot = m_Content.pivot;
            for (int axis = 0; axis < 2; axis++)
            {
                float excess = (m_ViewMax[axis] - m_ViewMin[axis]) - (m_ContentMax[axis] - m_ContentMin[axis]);
                if (excess > 0f)
                {
                    m_ContentMin[axis] -= excess * pivot[axis];
                    m_ContentMax[axis] += excess * (1f - pivot[axis]);
                }
            }
        }

        Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted)
            {
                return offset;
            }
            var min = m_ContentMin + delta;
            var max = m_ContentMax + delta;
            if (m_Horizontal)
            {
                if (min.x > m_ViewMin.x)
                {
                    offset.x = m_ViewMin.x - min.x;
                }
                else if (max.x < m_ViewMax.x)
                {
                    offset.x = m_ViewMax.x - max.x;
                }
            }
            if (m_Vertical)
            {
                if (max.y < m_ViewMax.y)
                {
                    offset.y = m_ViewMax.y - max.y;
                }
                else if (min.y > m_ViewMin.y)
                {
                    offset.y = m_ViewMin.y - min.y;
                }
            }
            return offset;
        }

        static float RubberDelta(float overStretching, float viewSize)
        {
            return (1f - 1f / (Math.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Math.Sign(overStretching);
        }

        // A critically damped spring toward target reaching it in about smoothTime (Unity's Mathf.SmoothDamp, no speed limit).
        static float SmoothDamp(float current, float target, ref float velocity, float smoothTime, float dt)
        {
            smoothTime = Math.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float x = omega * dt;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target;
            float temp = (velocity + omega * change) * dt;
            velocity = (velocity - omega * temp) * exp;
            float output = target + (change + temp) * exp;
            if (target - current > 0f == output > target)
            {
                output = target;
                velocity = (output - target) / dt;
            }
            return output;
        }
    }
}
