// Stand-in for Unity's UnityEngine.EventSystems: pointer events sent by the stand-in's pointer hooks (engine not rebuilt; see README).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub, while Unity's BaseEventData keeps it
        /// for its currentInputModule and selectedObject members.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        /// <summary>
        /// Always null in this stub, whereas Unity returns the event camera of the raycast module
        /// that recorded the press.
        /// </summary>
        public Camera pressEventCamera => null;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
        public static readonly EventFunction<IScrollHandler> scrollHandler = (h, d) => h.OnScroll((PointerEventData)d);

        private static bool Handles<T>(Component c) => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled);

        // To every active, enabled handler on the object; exceptions are printed.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
                return false;
            bool any = false;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!Handles<T>(c))
                    continue;
                any = true;
                try
                {
                    functor((T)(object)c, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return any;
        }

        // The first object up the parent chain that has a handler.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
                foreach (Component c in t.gameObject.GetComponents<Component>())
                    if (Handles<T>(c))
                        return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(root);
            Execute(handler, eventData, callbackFunction);
            return handler;
        }
    }

    // Also the stand-in's pointer: PointerEnter/PointerExit/Click/Scroll/Drag act as the mouse would.
    public class EventSystem : MonoBehaviour
    {
        internal static EventSystem s_Current;
        private PointerEventData m_Pointer;
        private GameObject m_Hover;

        public static EventSystem current
        {
            // With no event system, this getter creates one on a new GameObject named EventSystem.
            // Unity's getter returns null until an EventSystem is enabled.
            get
            {
                if (s_Current == null)
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
            set => s_Current = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }

        private PointerEventData Pointer => m_Pointer ?? (m_Pointer = new PointerEventData(this));

        private void Awake()
        {
            if (s_Current == null)
                s_Current = this;
        }

        /// <summary>
        /// In this stub, a selection change only deactivates or activates a TMP_InputField
        /// directly. Unity instead sends deselect and select events through ExecuteEvents to the
        /// old and new objects, and their handlers do the reacting.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            GameObject old = currentSelectedGameObject;
            if (old == selected)
                return;
            currentSelectedGameObject = selected;
            if (old != null && old.TryGetComponent(out TMP_InputField oldField))
                oldField.DeactivateInputField();
            if (selected != null && selected.TryGetComponent(out TMP_InputField field))
                field.ActivateInputField();
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
                chain.Add(t.gameObject);
            return chain;
        }

        private static Vector2 Centre(GameObject go)
        {
            if (!(go.transform is RectTransform r))
                return go.transform.position;
            var c = new Vector3[4];
            r.GetWorldCorners(c);
            return (c[0] + c[2]) / 2f;
        }

        // Points the shared event data (and the mouse) at the object's centre.
        private PointerEventData Aim(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            PointerEventData d = Pointer;
            d.pointerCurrentRaycast = new RaycastResult { gameObject = go };
            d.position = Centre(go);
            d.button = button;
            d.delta = d.scrollDelta = Vector2.zero;
            Input.SetMousePosition(d.position);
            return d;
        }

        // Hover moves to go: exit to the old chain, enter to the new one (child first).
        public void PointerEnter(GameObject go)
        {
            PointerEventData d = Aim(go);
            List<GameObject> old = Chain(m_Hover), now = Chain(go);
            m_Hover = go;
            foreach (GameObject o in old)
                if (!now.Contains(o))
                    ExecuteEvents.Execute(o, d, ExecuteEvents.pointerExitHandler);
            foreach (GameObject o in now)
                if (!old.Contains(o))
                    ExecuteEvents.Execute(o, d, ExecuteEvents.pointerEnterHandler);
        }

        // Hover leaves; the pointer is then over toward (default: the root canvas).
        public void PointerExit(GameObject toward = null)
        {
            if (toward == null)
                foreach (Canvas c in FindObjectsOfType<Canvas>())
                    if (c.transform.parent == null)
                    {
                        toward = c.gameObject;
                        break;
                    }
            Pointer.pointerCurrentRaycast = new RaycastResult { gameObject = toward };
            List<GameObject> old = Chain(m_Hover);
            m_Hover = null;
            foreach (GameObject o in old)
                ExecuteEvents.Execute(o, Pointer, ExecuteEvents.pointerExitHandler);
        }

        // Press: a click elsewhere deselects, then pointer down goes up the chain.
        private void Press(GameObject go, PointerEventData d)
        {
            GameObject selectable = null;
            for (Transform t = go.transform; t != null && selectable == null; t = t.parent)
                if (t.TryGetComponent(out Selectable s) && s.isActiveAndEnabled)
                    selectable = t.gameObject;
            if (selectable != currentSelectedGameObject)
                SetSelectedGameObject(null);
            ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerDownHandler);
        }

        public void Click(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            PointerEventData d = Aim(go, button);
            Press(go, d);
            ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerClickHandler);
        }

        public void Scroll(GameObject go, float delta)
        {
            PointerEventData d = Aim(go);
            d.scrollDelta = new Vector2(0, delta);
            ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.scrollHandler);
        }

        // Press, begin drag, drag by delta (screen pixels), end drag, release.
        public void Drag(GameObject go, Vector2 delta)
        {
            PointerEventData d = Aim(go);
            Press(go, d);
            GameObject target = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            ExecuteEvents.Execute(target, d, ExecuteEvents.beginDragHandler);
            d.position += delta;
            d.delta = delta;
            Input.SetMousePosition(d.position);
            ExecuteEvents.Execute(target, d, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(target, d, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerUpHandler);
        }
    }
}
