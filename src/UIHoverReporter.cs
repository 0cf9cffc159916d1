/*
 * Passes pointer enter and exit to optional callbacks, then resends the same event to the nearest
 * handler at or above the parent, which must exist.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIHoverReporter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public System.Action OnEnter;
    public System.Action OnExit;

    public void OnPointerEnter(PointerEventData e) { OnEnter?.Invoke(); ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, e, ExecuteEvents.pointerEnterHandler); }
    public void OnPointerExit(PointerEventData e)  { OnExit?.Invoke();  ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, e, ExecuteEvents.pointerExitHandler);  }
}
