using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LineRenderer))]
public class MenuPlayerTrail : MonoBehaviour
{
    private LineRenderer line;
    /// <summary>
    /// Read only in Start; changing it at runtime leaves the array and line at the old length.
    /// </summary>
    public int trailLength = 40;
    public float pointSpacing = 0.1f;
    public float lag = 10;
    private Vector3[] points;
    void Start()
    {
        line = GetComponent<LineRenderer>();
        line.positionCount = trailLength;
        points = new Vector3[trailLength];
        // Initialize trail positions behind the object
        for (int i = 0; i < trailLength; i++)
        {
            // Lays the points out in a straight line to the left: point 5 with spacing 0.1 sits
            // 0.5 left.
            points[i] = transform.position - new Vector3(i * pointSpacing, 0, 0);
        }
        line.SetPositions(points);
    }

    void Update()
    {
        // Update the first point to follow the object
        points[0] = new Vector3(
            transform.position.x,
            Mathf.Lerp(points[0].y, transform.position.y, Time.deltaTime*lag),
            transform.position.z
        );

        // Update the rest of the points to follow the previous one
        for (int i = 1; i < trailLength; i++)
        {
            // Each point chases the one before it, already updated this frame, so the delay grows
            // along the trail.
            points[i] = new Vector3(
                transform.position.x - i * pointSpacing,
                Mathf.Lerp(points[i].y, points[i - 1].y, Time.deltaTime * lag),
                transform.position.z
            );
        }

        line.SetPositions(points);
    }
}
