// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events, Canvas,
// RectTransform) and TextMesh Pro (TMPro). Nothing draws; the event system finds raycast-target
// graphics by their screen rectangles on an overlay canvas and calls the handler interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        private Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), pivotPoint = new Vector2(0.5f, 0.5f), size = new Vector2(100, 100);

        private Rect ParentRect
            => parentTransform is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        private Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                return new Vector2(p.x + p.width * (min.x + (max.x - min.x) * pivotPoint.x), p.y + p.height * (min.y + (max.y - min.y) * pivotPoint.y));
            }
        }

        private void KeepAnchored(Action change)
        {
            Vector2 ap = anchoredPosition;
            change();
            anchoredPosition = ap;
        }

        public Vector2 anchorMin { get => min; set => KeepAnchored(() => min = value); }
        public Vector2 anchorMax { get => max; set => KeepAnchored(() => max = value); }
        public Vector2 pivot { get => pivotPoint; set => KeepAnchored(() => pivotPoint = value); }
        public Vector2 sizeDelta { get => size; set => size = value; }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { Vector2 r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - size * pivotPoint;
            set { Vector2 d = value - offsetMin; size -= d; anchoredPosition += d * (Vector2.one - pivotPoint); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + size * (Vector2.one - pivotPoint);
            set { Vector2 d = value - offsetMax; size += d; anchoredPosition += d * pivotPoint; }
        }

        /// <summary>A root canvas spans the screen; below it the size follows the anchors.</summary>
        public Rect rect
        {
            get
            {
                Vector2 s = parentTransform is RectTransform || gameObject.GetComponent<Canvas>() == null
                    ? ParentRect.size * (max - min) + size
                    : new Vector2(Screen.width, Screen.height);
                return new Rect(-pivotPoint.x * s.x, -pivotPoint.y * s.y, s.x, s.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            Vector2 parent = ParentRect.size;
            if (axis == Axis.Horizontal) size.x = value - parent.x * (max.x - min.x);
            else size.y = value - parent.y * (max.y - min.y);
        }

        /// <summary>The rectangle in world space; for an overlay canvas that is screen space.</summary>
        internal Rect WorldRect
        {
            get
            {
                Rect r = rect;
                Vector3 a = TransformPoint(r.min), b = TransformPoint(r.max);
                return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
            }
        }

        internal void CopyLayout(RectTransform source)
        {
            min = source.min;
            max = source.max;
            pivotPoint = source.pivotPoint;
            size = source.size;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : MonoBehaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;
        public Canvas rootCanvas => isRootCanvas ? this : transform.parent.GetComponentInParent<Canvas>(true).rootCanvas;

        private void Awake()
        {
            if (isRootCanvas && renderMode == RenderMode.ScreenSpaceOverlay) transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = cam == null ? new Vector3(screenPoint.x, screenPoint.y, rect.position.z) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
            // This always returns true and uses the plane at the rect's z, while Unity intersects
            // the rectangle's own plane and returns false when the ray misses it.
            return true;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public int sortingOrder;
        public int depth;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        /// <summary>Calls the handler on each enabled component of the object that has it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool handled = false;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!(c is T handler) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                functor(handler, eventData);
                handled = true;
            }
            return handled;
        }

        /// <summary>Runs on the object or its nearest ancestor that handles the event.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root?.transform; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            }
            return null;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable() { if (current == null) current = this; }
        private void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var data = new BaseEventData(this);
            ExecuteEvents.Execute(currentSelectedGameObject, data, ExecuteEvents.deselectHandler);
            currentSelectedGameObject = selected;
            ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
        }

        /// <summary>Raycast-target graphics whose screen rectangle holds the point, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var order = new Dictionary<Transform, int>();
            foreach (Canvas canvas in Engine.Find<Canvas>().Where(c => c.isRootCanvas)) Number(canvas.transform, order);
            // Any raycast-target graphic under a root canvas counts, with no GraphicRaycaster
            // needed. Rectangles are read as screen space whatever the render mode, while in Unity
            // only canvases with a raycaster take part.
            foreach (Graphic g in Engine.Find<Graphic>())
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled || !order.ContainsKey(g.transform)) continue;
                if (!((RectTransform)g.transform).WorldRect.Contains(eventData.position)) continue;
                Canvas canvas = g.GetComponentInParent<Canvas>().rootCanvas;
                raycastResults.Add(new RaycastResult { gameObject = g.gameObject, sortingOrder = canvas.sortingOrder, depth = order[g.transform] });
            }
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));
        }

        private static void Number(Transform t, Dictionary<Transform, int> order)
        {
            order[t] = order.Count;
            foreach (Transform child in t.children) Number(child, order);
        }

        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = InputSystem.Mouse.current.position.ReadValue() }, results);
            return results.Count > 0;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
        public void OnPointerClick(PointerEventData eventData) { if (interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        private bool on;
        public Events.UnityEvent<bool> onValueChanged { get; } = new Events.UnityEvent<bool>();

        /// <summary>A change of value tells the listeners.</summary>
        public bool isOn
        {
            get => on;
            set { if (on != value) { on = value; onValueChanged.Invoke(value); } }
        }

        public void SetIsOnWithoutNotify(bool value) => on = value;
        public void OnPointerClick(PointerEventData eventData) { if (interactable) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        private float current;
        /// <summary>
        /// Setting minValue or maxValue here leaves the current value unchanged, while Unity's
        /// Slider clamps it again to the new range.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public Events.UnityEvent<float> onValueChanged { get; } = new Events.UnityEvent<float>();

        /// <summary>Clamped to the range; a change tells the listeners.</summary>
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v != current) { current = v; onValueChanged.Invoke(v); }
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        /// <summary>
        /// Setting this neither clamps it to any options nor notifies anyone; TMP_Dropdown clamps
        /// the value and calls onValueChanged.
        /// </summary>
        public int value { get; set; }
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        private string current = "";
        public UnityEngine.Events.UnityEvent<string> onValueChanged { get; } = new UnityEngine.Events.UnityEvent<string>();

        /// <summary>A change of text tells the listeners, from code as from typing.</summary>
        public string text
        {
            get => current;
            set { if (current != value) { current = value; onValueChanged.Invoke(value); } }
        }

        public void SetTextWithoutNotify(string value) => current = value;
    }
}
