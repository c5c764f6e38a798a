// Stand-in for Unity's UnityEngine.UI: Graphic, Image, Selectable, Button, ScrollRect, Scrollbar and layout components (engine not rebuilt; see README).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private Type m_Type;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set => m_PreserveAspect = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }
    }

    // A pressed Selectable becomes the EventSystem's selected object.
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity's Selectable also skips this when EventSystem.current is null or its
            // navigation mode is None. In this stub, a null current event system throws, and
            // navigation is not checked.
            if (eventData.button == PointerEventData.InputButton.Left && m_Interactable)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && interactable)
                m_OnClick.Invoke();
        }
    }

    public class Scrollbar : Selectable { }

    // Vertical scrolling only, clamped to the content; positions are in the viewport's local units.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] private (float, float, float, float, float) m_Prev;
        [NonSerialized] private bool m_HasPrev, m_Dragging;
        [NonSerialized] private Vector2 m_PointerStart, m_ContentStart;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        private RectTransform View => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        // View min/size and content min/size (content at least as tall as the view, grown around its pivot).
        private (float vMin, float vSize, float cMin, float cSize) Bounds()
        {
            RectTransform view = View;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float a = view.InverseTransformPoint(corners[0]).y, b = view.InverseTransformPoint(corners[1]).y;
            float cMin = Math.Min(a, b), cSize = Math.Abs(b - a), vSize = view.rect.height;
            if (cSize < vSize)
            {
                cMin -= (vSize - cSize) * m_Content.pivot.y;
                cSize = vSize;
            }
            return (view.rect.yMin, vSize, cMin, cSize);
        }

        // 0 bottom, 1 top.
        public float verticalNormalizedPosition
        {
            get
            {
                var b = Bounds();
                if (b.cSize <= b.vSize)
                    return b.vMin > b.cMin + 0.001f ? 1 : 0;
                return (b.vMin - b.cMin) / (b.cSize - b.vSize);
            }
            set
            {
                var b = Bounds();
                float delta = b.vMin - value * (b.cSize - b.vSize) - b.cMin;
                if (Math.Abs(delta) > 0.001f)
                    m_Content.anchoredPosition += new Vector2(0, delta);
            }
        }

        /// <summary>
        /// Clamps at once. Unity's ScrollRect defaults to Elastic movement with inertia, so content
        /// can overshoot, spring back and keep gliding after a drag, and it can also scroll
        /// horizontally; none of that happens in this stub.
        /// </summary>
        private void MoveTo(float y)
        {
            m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, y);
            var b = Bounds();
            float below = b.vMin - b.cMin, above = b.vMin + b.vSize - (b.cMin + b.cSize);
            if (below < -0.001f)
                m_Content.anchoredPosition += new Vector2(0, below);
            else if (above > 0.001f)
                m_Content.anchoredPosition += new Vector2(0, above);
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (m_Content != null)
                MoveTo(m_Content.anchoredPosition.y - data.scrollDelta.y);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || m_Content == null)
                return;
            m_Dragging = true;
            m_PointerStart = View.InverseTransformPoint(eventData.position);
            m_ContentStart = m_Content.anchoredPosition;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Dragging)
                MoveTo(m_ContentStart.y + ((Vector2)View.InverseTransformPoint(eventData.position) - m_PointerStart).y);
        }

        public virtual void OnEndDrag(PointerEventData eventData) => m_Dragging = false;

        // As Unity's LateUpdate: onValueChanged when the content moved or the bounds changed.
        private void Update()
        {
            if (m_Content == null)
                return;
            var b = Bounds();
            var now = (b.vMin, b.vSize, b.cMin, b.cSize, m_Content.anchoredPosition.y);
            if (m_HasPrev && now != m_Prev)
                m_OnValueChanged.Invoke(new Vector2(0, verticalNormalizedPosition));
            m_Prev = now;
            m_HasPrev = true;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : MonoBehaviour
    {
        /// <summary>
        /// Unity's LayoutElement feeds these values to parent layout groups; this stub only holds
        /// them.
        /// </summary>
        [SerializeField] private float m_PreferredWidth = -1, m_PreferredHeight = -1;

        public float preferredWidth
        {
            get => m_PreferredWidth;
            set => m_PreferredWidth = value;
        }

        public float preferredHeight
        {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class GridLayoutGroup : MonoBehaviour
    {
        /// <summary>
        /// Only stored: Unity's GridLayoutGroup sizes and places its children in these cells, while
        /// this stub moves no child.
        /// </summary>
        [SerializeField] private Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] private int m_ConstraintCount = 2;

        public Vector2 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
        }

        public int constraintCount
        {
            get => m_ConstraintCount;
            set => m_ConstraintCount = value;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        /// <summary>
        /// Only stored: Unity's AspectRatioFitter resizes its RectTransform to the ratio in the
        /// chosen mode, while this stub never changes the RectTransform.
        /// </summary>
        [SerializeField] private AspectMode m_AspectMode;
        [SerializeField] private float m_AspectRatio = 1;

        public AspectMode aspectMode
        {
            get => m_AspectMode;
            set => m_AspectMode = value;
        }

        public float aspectRatio
        {
            get => m_AspectRatio;
            set => m_AspectRatio = value;
        }
    }
}
