/*
 * Evaluates a Catmull-Rom curve through the points after converting them from the object's local
 * space to world space. t is spread by approximate arc length, so equal steps of t cover roughly
 * equal distance. GetPoint rebuilds the world points, phantom ends and segment lengths on every
 * call. GetTangent calls GetPoint twice, so each tangent costs two full rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathSpawner : MonoBehaviour
{
    // ── Inspector Fields ──────────────────────────────────────────────
    [Header("Path")]
    public List<Vector3> points = new List<Vector3>
    {
        new Vector3(-2, 0, 0),
        new Vector3(-1, 1, 0),
        new Vector3( 1, 1, 0),
        new Vector3( 2, 0, 0)
    };

    public bool closedLoop = false;

    [Header("Spawning")]
    public GameObject prefab;
    public int count = 5;

    [Header("Rotation")]
    public Vector3 rotationOffset = Vector3.zero;

    [Header("Spawned Objects")]
    public List<GameObject> spawnedObjects = new List<GameObject>();

    // ── Path Evaluation ───────────────────────────────────────────────

    /// <summary>Returns a point on the path at parameter t (0–1), relative to the spawner's transform.</summary>
    public Vector3 GetPoint(float t)
    {
        if (points.Count < 2) return transform.position;

        List<Vector3> pts = new List<Vector3>();
        foreach (var p in points)
            pts.Add(transform.TransformPoint(p));

        // Appending the first point adds one more segment, from the last point back to the start.
        if (closedLoop)
            pts.Add(pts[0]); // close the loop

        // Add phantom endpoints for Catmull-Rom
        Vector3 start = pts[0] - (pts[1] - pts[0]);
        // Each phantom end mirrors its neighbour through the end point, e.g. points (0,0) and
        // (1,0) give a start of (-1,0), so the first and last real segments still have a control
        // point on each side.
        Vector3 end = pts[pts.Count - 1] + (pts[pts.Count - 1] - pts[pts.Count - 2]);

        List<Vector3> full = new List<Vector3>();
        full.Add(start);
        full.AddRange(pts);
        full.Add(end);

        // Calculate total arc length and per-segment lengths
        float totalLength = 0f;
        List<float> segLengths = new List<float>();
        // Segment seg reads full[seg-1] to full[seg+2], so seg runs from 1 to Count-3; n world
        // points give n-1 segments, stored at index seg-1.
        for (int seg = 1; seg < full.Count - 2; seg++)
        {
            float len = CatmullRomLength(full, seg);
            segLengths.Add(len);
            totalLength += len;
        }

        // Find which segment t falls in by accumulated arc length
        float targetLength = t * totalLength;
        float accumulated = 0f;

        for (int seg = 0; seg < segLengths.Count; seg++)
        {
            // The last-segment test also catches t above 1; e.g. lengths 2 and 3 with t 0.6 give a
            // target of 3, which skips segment 0 (2 < 3) and lands in segment 1 at localT (3-2)/3
            // ≈ 0.33.
            if (accumulated + segLengths[seg] >= targetLength || seg == segLengths.Count - 1)
            {
                // Max avoids dividing by zero when duplicate points make a zero-length segment;
                // the clamp pins t below 0 or above 1 to the path ends.
                float localT = (targetLength - accumulated) / Mathf.Max(segLengths[seg], 0.0001f);
                return CatmullRomPoint(full, seg + 1, Mathf.Clamp01(localT));
            }
            accumulated += segLengths[seg];
        }

        return full[full.Count - 2];
    }

    private Vector3 CatmullRomPoint(List<Vector3> pts, int seg, float t)
    {
        Vector3 A = pts[seg - 1];
        Vector3 B = pts[seg];
        Vector3 C = pts[seg + 1];
        Vector3 D = pts[seg + 2];

        // Uniform Catmull-Rom: at t 0 it returns B and at t 1 it returns C, with tangents (C-A)/2
        // and (D-B)/2 at those ends.
        return 0.5f * (
            2f * B +
            (-A + C) * t +
            (2f * A - 5f * B + 4f * C - D) * t * t +
            (-A + 3f * B - 3f * C + D) * t * t * t
        );
    }

    /// <summary>Returns the XY tangent (direction of travel) on the path at parameter t (0–1), relative to the spawner's transform.</summary>
    public Vector3 GetTangent(float t)
    {
        // This is a central difference over ±0.001 of t; near 0 or 1 one side clamps, so the step
        // becomes one-sided, and if both samples coincide, normalized gives a zero vector.
        float epsilon = 0.001f;
        Vector3 before = GetPoint(Mathf.Clamp01(t - epsilon));
        Vector3 after = GetPoint(Mathf.Clamp01(t + epsilon));
        return (after - before).normalized;
    }

    // ── Arc Length Helpers ────────────────────────────────────────────

    private float CatmullRomLength(List<Vector3> pts, int seg, int steps = 10)
    {
        // The length is the sum of 10 straight chords; chords cut across bends, so curved segments
        // come out slightly short and the arc-length spacing is approximate.
        float length = 0f;
        Vector3 prev = CatmullRomPoint(pts, seg, 0f);
        for (int i = 1; i <= steps; i++)
        {
            Vector3 curr = CatmullRomPoint(pts, seg, (float)i / steps);
            length += Vector3.Distance(prev, curr);
            prev = curr;
        }
        return length;
    }
}
