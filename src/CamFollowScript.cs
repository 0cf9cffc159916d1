/*
 * Eases an orthographic camera toward a point offset from a followed object, and toward a target
 * zoom. Per-axis flags decide whether each target coordinate tracks the object or stays fixed.
 * LateUpdate approaches whatever targets are currently set.
 */
using UnityEngine;

public class CamFollowScript : MonoBehaviour
{
    public GameObject followTarget;
    Camera cam;
    public float xOffset;
    public float yOffset = 2;

    public bool followX;
    public bool followY;

    /// <summary>
    /// On an axis that is not followed, these stay 0 until forceCamUpdate sets them to the offset.
    /// </summary>
    float targetX;
    float targetY;

    public float followLerpSpeed = 20;

    public float zoomLerpSpeed = 10;

    public float camSize = 5;

    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
    }


    /// <summary>
    /// Only sets the targets; the camera moves toward them on the next LateUpdate.
    /// </summary>
    public void forceCamUpdate()
    {
        if (followX)
        {
            targetX = followTarget.transform.position.x + xOffset;
        }
        else
        {
            targetX = xOffset;
        }

        if (followY)
        {
            targetY = followTarget.transform.position.y + yOffset;
        }
        else
        {
            targetY = yOffset;
        }
    }

    void LateUpdate()
    {
        if (!followTarget)
        {
            return;
        }


        if (followX)
        {
            targetX = followTarget.transform.position.x + xOffset;
        }


        if (followY)
        {
            targetY = followTarget.transform.position.y + yOffset;
        }

        // Closes a fixed share of the remaining gap each frame. At 60 fps with speed 20, t is
        // about 0.33, so the camera moves about a third of the way per frame; Mathf.Lerp clamps t
        // above 1.
        float setX = Mathf.Lerp(transform.position.x, targetX, Time.deltaTime * followLerpSpeed);
        float setY = Mathf.Lerp(transform.position.y, targetY, Time.deltaTime * followLerpSpeed);

        float setZoom = Mathf.Lerp(cam.orthographicSize, camSize, Time.deltaTime * zoomLerpSpeed);

        transform.position = new Vector3(setX, setY, -10);

        cam.orthographicSize = setZoom;

    }
}
