/*
 * On each left mouse click, logs every UI element that the EventSystem's raycasters hit under the
 * cursor. Each log line gives the element's sorting order and depth.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class RaycastDebugger : MonoBehaviour
{
    void Update()
    {
        if (Mouse.current.leftButton.wasPressedThisFrame)
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = Mouse.current.position.ReadValue();

            List<RaycastResult> results = new List<RaycastResult>();
            // RaycastAll fills the list sorted by the EventSystem, so the first line logged is the
            // topmost hit.
            EventSystem.current.RaycastAll(data, results);

            foreach (RaycastResult r in results)
            {
                Debug.Log($"Hit: {r.gameObject.name} | Order: {r.sortingOrder} | Depth: {r.depth}");
            }
        }
    }
}
