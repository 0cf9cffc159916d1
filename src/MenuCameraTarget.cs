/*
 * Settings for one view, read by MenuCameraHelper: delay and duration in seconds, and the target
 * orthographic size.
 */
using UnityEngine;

public class MenuCameraTarget : MonoBehaviour
{
    [SerializeField] public float delay;
    [SerializeField] public float duration = 2f;
    [SerializeField] public float camSize = 5f;
}
