using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Holds settings only; no snapping is done in this class.
/// </summary>
public class SnapToGroundScript : MonoBehaviour
{
    public float raycastDistance = 100f; // how far down to look
    /// <summary>
    /// ~0 sets every bit, so all layers count as ground by default.
    /// </summary>
    public LayerMask groundLayer = ~0;          // which layers count as "ground"
    public float yOffset = 1f;           // height above the hit point to place the object

    [Header("Edge Detection")]
    public float edgeCoarseStep = 0.5f;  // distance between scan points along Z
    public float edgeMaxSearchDistance = 20f;  // how far to look for edges before giving up
    public int edgeBinaryIterations = 12;  // precision of edge refinement
}
