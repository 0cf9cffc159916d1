/*
 * Enables the Input System's touch simulation once, in Awake, only when the serialized flag is
 * ticked.
 */
using UnityEngine;
using UnityEngine.InputSystem.EnhancedTouch;
using TouchSimulation = UnityEngine.InputSystem.EnhancedTouch.TouchSimulation;


public class EnableTouchSimulation : MonoBehaviour
{
    [SerializeField] private bool m_EnableTouchSimulation;

    private void Awake()
    {
        if (m_EnableTouchSimulation)
            TouchSimulation.Enable();
    }
}
