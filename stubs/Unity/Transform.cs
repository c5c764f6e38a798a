// Stand-in for Unity's Transform, RectTransform, RectTransformUtility, Canvas and Camera: plain layout, rotation ignored (engine not rebuilt; see README).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        [SerializeField] internal Vector3 m_LocalEuler;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() { }

        public virtual Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 lossyScale => (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        // World space is the root canvas's pixels (= screen pixels).
        public Vector3 position
        {
            get => (object)m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        // A snapshot: children may be moved or destroyed while iterating.
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 inv = Vector3.Div(Vector3.one, lossyScale);
                return Matrix4x4.TS(-Vector3.Scale(position, inv), inv);
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPosition + Vector3.Scale(m_LocalScale, p);
            return (object)m_Parent == null ? q : m_Parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = (object)m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            return Vector3.Div(q - localPosition, m_LocalScale);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void Rotate(Vector3 eulers)
        {
            Vector3 e = m_LocalEuler + eulers;
            m_LocalEuler = new Vector3(Wrap(e.x), Wrap(e.y), Wrap(e.z));
        }

        private static float Wrap(float a) => (a % 360f + 360f) % 360f;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform t = parent; (object)t != null; t = t.m_Parent)
                if (t == this)
                    return;
            Vector3 p = position, s = lossyScale;
            bool before = m_GameObject.Live;
            Detach();
            if ((object)parent != null)
                Attach(parent);
            if (worldPositionStays)
            {
                m_LocalScale = (object)parent == null ? s : Vector3.Div(s, parent.lossyScale);
                position = p;
            }
            m_GameObject.Transition(before);
        }

        internal void Attach(Transform p)
        {
            Detach();
            m_Parent = p;
            p.m_Children.Add(this);
        }

        internal void Detach()
        {
            if ((object)m_Parent != null)
                m_Parent.m_Children.Remove(this);
            m_Parent = null;
        }

        /// <summary>
        /// A root transform always gives 0 here, while Unity gives a root its position among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => (object)m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root is left where it is in this stub, while Unity reorders it among the scene's
            // root objects.
            if ((object)m_Parent == null)
                return;
            List<Transform> list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        // A UI component added to a plain GameObject turns its Transform into a RectTransform.
        internal RectTransform ToRect()
        {
            var r = new RectTransform { m_GameObject = m_GameObject, m_LocalScale = m_LocalScale, m_LocalEuler = m_LocalEuler, m_Parent = m_Parent };
            if ((object)m_Parent != null)
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = r;
            foreach (Transform c in m_Children)
            {
                c.m_Parent = r;
                r.m_Children.Add(c);
            }
            r.localPosition = m_LocalPosition;
            m_GameObject.m_Comps[m_GameObject.m_Comps.IndexOf(this)] = r;
            m_GameObject.m_Transform = r;
            m_Destroyed = true;
            return r;
        }
    }

    // size = sizeDelta + (anchorMax - anchorMin) * parent size; localPosition = anchor reference point + anchoredPosition.
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set => m_AnchoredPosition = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set
            {
                Vector2 before = Size;
                m_SizeDelta = value;
                Resized(before);
            }
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set
            {
                Vector2 before = Size;
                m_AnchorMin = value;
                Resized(before);
            }
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set
            {
                Vector2 before = Size;
                m_AnchorMax = value;
                Resized(before);
            }
        }

        internal Vector2 Size
        {
            get
            {
                Vector2 ps = m_Parent is RectTransform p ? p.Size : Vector2.zero;
                return new Vector2(m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * ps.x, m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * ps.y);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 s = Size;
                return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y);
            }
        }

        private Vector2 AnchorRef
        {
            get
            {
                if (!(m_Parent is RectTransform p))
                    return Vector2.zero;
                Rect r = p.rect;
                return new Vector2(r.x + r.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                    r.y + r.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 a = AnchorRef + m_AnchoredPosition;
                return new Vector3(a.x, a.y, m_LocalPosition.z);
            }
            set
            {
                m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorRef;
                m_LocalPosition.z = value.z;
            }
        }

        // Order: bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }

        // OnRectTransformDimensionsChange here and in children whose stretch anchors follow the change.
        private void Resized(Vector2 before)
        {
            Vector2 d = Size - before;
            if (d != Vector2.zero)
                Resized(d.x, d.y);
        }

        private void Resized(float dx, float dy)
        {
            if (m_GameObject.Live)
                foreach (Component c in m_GameObject.m_Comps.ToArray())
                    if (c is MonoBehaviour mb && mb.isActiveAndEnabled)
                        MonoBehaviour.Call(mb, "OnRectTransformDimensionsChange");
            foreach (Transform t in m_Children.ToArray())
            {
                if (!(t is RectTransform r))
                    continue;
                float cx = (r.m_AnchorMax.x - r.m_AnchorMin.x) * dx, cy = (r.m_AnchorMax.y - r.m_AnchorMin.y) * dy;
                if (cx != 0 || cy != 0)
                    r.Resized(cx, cy);
            }
        }

        // The root canvas: 1920x1080 placed so that world = screen pixels.
        internal void FillScreen()
        {
            m_AnchorMin = m_AnchorMax = Vector2.zero;
            m_Pivot = new Vector2(0.5f, 0.5f);
            m_SizeDelta = new Vector2(Screen.width, Screen.height);
            m_AnchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the world point is returned as the screen point. This matches
        /// Unity only for a null camera (Screen Space Overlay), since Unity otherwise projects
        /// through the camera.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // This is always true and the camera is ignored here. Unity projects through the given
            // camera and returns false when the ray misses the rectangle's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    public sealed class Camera : Behaviour { }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;

        /// <summary>
        /// Here the value is only stored, while in Unity a root canvas's scaleFactor also scales
        /// its RectTransform and with it every UI element under it.
        /// </summary>
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = value;
        }

        internal override void OnAdded()
        {
            // The root canvas is fitted to the screen once, when it is added. Unity keeps a root
            // canvas's RectTransform matched to the screen as the screen size changes.
            if (transform is RectTransform r && (object)r.parent == null)
                r.FillScreen();
        }
    }
}
