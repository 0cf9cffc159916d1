// Stand-in for Unity's 2D physics (UnityEngine): Rigidbody2D, box and capsule colliders as
// axis-aligned boxes, contacts with filters, trigger messages and the BoxCast / Raycast /
// OverlapCircle queries. PhysicsWorld.Step is the physics step of the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Static }

    public sealed class Rigidbody2D : Component
    {
        private RigidbodyType2D type = RigidbodyType2D.Dynamic;
        internal readonly List<ContactPoint2D> contacts = new List<ContactPoint2D>();
        public float gravityScale = 1f;
        public Vector2 linearVelocity { get; set; }
        public float linearVelocityX { get => linearVelocity.x; set => linearVelocity = new Vector2(value, linearVelocity.y); }
        public float linearVelocityY { get => linearVelocity.y; set => linearVelocity = new Vector2(linearVelocity.x, value); }

        public RigidbodyType2D bodyType
        {
            get => type;
            set { type = value; if (value == RigidbodyType2D.Static) linearVelocity = Vector2.zero; }
        }

        public bool IsTouching(ContactFilter2D filter) => contacts.Any(filter.Keeps);

        public int GetContacts(ContactFilter2D filter, List<ContactPoint2D> results)
        {
            results.Clear();
            results.AddRange(contacts.Where(filter.Keeps));
            return results.Count;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal virtual Vector2 Size => Vector2.one;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        /// <summary>
        /// The stub treats every collider as an axis-aligned box that follows position, offset and
        /// scale but ignores rotation. Unity uses the collider's real shape and rotates it with the
        /// transform.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 p = transform.position;
                return new Bounds(new Vector3(p.x + offset.x * s.x, p.y + offset.y * s.y, p.z),
                    new Vector3(Math.Abs(Size.x * s.x), Math.Abs(Size.y * s.y), 0));
            }
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 Size => size;
    }

    /// <summary>
    /// In this stub the capsule is handled as a plain box of this size, without rounded ends,
    /// unlike Unity's capsule shape.
    /// </summary>
    public sealed class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);
        internal override Vector2 Size => size;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask, useNormalAngle;
        public LayerMask layerMask;
        public float minNormalAngle, maxNormalAngle;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        public void SetNormalAngle(float min, float max) { minNormalAngle = min; maxNormalAngle = max; useNormalAngle = true; }

        internal bool Keeps(ContactPoint2D c)
        {
            if (useLayerMask && (layerMask.value & (1 << c.collider.gameObject.layer)) == 0) return false;
            if (!useNormalAngle) return true;
            float angle = Mathf.Repeat(Mathf.Atan2(c.normal.y, c.normal.x) * Mathf.Rad2Deg, 360f);
            return angle >= minNormalAngle && angle <= maxNormalAngle;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);

        private static IEnumerable<Collider2D> InMask(int mask)
            => Engine.Find<Collider2D>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0);

        /// <summary>The nearest collider that the box meets while it sweeps along direction.</summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            // The angle argument is never read, so the swept box always stays axis-aligned. Unity
            // rotates the box by that angle.
            Vector2 dir = direction.normalized;
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (Collider2D c in InMask(layerMask))
            {
                Bounds b = c.bounds;
                Vector2 min = (Vector2)b.min - size / 2, max = (Vector2)b.max + size / 2;
                if (Sweep(origin, dir, min, max, out float t) && t <= distance && t < best.distance)
                    best = new RaycastHit2D { collider = c, distance = t, point = origin + dir * t };
            }
            return best.collider == null ? default : best;
        }

        /// <summary>
        /// The default mask ~0 hits every layer in this stub. In Unity the default is
        /// Physics2D.DefaultRaycastLayers, which leaves out the Ignore Raycast layer.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = ~0)
            => BoxCast(origin, Vector2.zero, 0f, direction, distance, layerMask);

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            foreach (Collider2D c in InMask(layerMask))
            {
                Bounds b = c.bounds;
                var nearest = new Vector2(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y));
                if ((nearest - point).sqrMagnitude <= radius * radius) return c;
            }
            return null;
        }

        private static bool Sweep(Vector2 o, Vector2 d, Vector2 min, Vector2 max, out float t)
        {
            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (Math.Abs(da) < 1e-9f)
                {
                    if (oa < lo || oa > hi) { t = 0; return false; }
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                tMin = Math.Max(tMin, near);
                tMax = Math.Min(tMax, far);
            }
            t = tMin;
            return tMin <= tMax;
        }
    }

    /// <summary>The physics step: moves bodies, pushes dynamic ones out of solid colliders, keeps
    /// their contacts and sends trigger enter and exit messages.</summary>
    internal static class PhysicsWorld
    {
        private const float Eps = 1e-3f;
        private static HashSet<(Collider2D, Collider2D)> overlaps = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset() => overlaps.Clear();

        private static bool Overlap(Bounds a, Bounds b)
            => a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y;

        internal static void Step(float dt)
        {
            Collider2D[] colliders = Engine.Find<Collider2D>().Where(c => c.enabled).ToArray();
            Rigidbody2D[] bodies = Engine.Find<Rigidbody2D>().ToArray();
            foreach (Rigidbody2D body in bodies)
            {
                body.contacts.Clear();
                if (body.bodyType == RigidbodyType2D.Static) continue;
                Collider2D[] own = colliders.Where(c => c.attachedRigidbody == body && !c.isTrigger).ToArray();
                Bounds[] before = own.Select(c => c.bounds).ToArray();
                body.linearVelocity += Physics2D.gravity * body.gravityScale * dt;
                body.transform.position += (Vector3)(body.linearVelocity * dt);
                for (int i = 0; i < own.Length; i++)
                {
                    foreach (Collider2D other in colliders)
                    {
                        if (other.isTrigger || other.attachedRigidbody == body || !Overlap(own[i].bounds, other.bounds)) continue;
                        Resolve(body, own[i], before[i], other);
                    }
                }
            }
            SendTriggers(colliders);
        }

        private static void Resolve(Rigidbody2D body, Collider2D mine, Bounds prev, Collider2D other)
        {
            Bounds cur = mine.bounds, o = other.bounds;
            Vector2 normal;
            if (prev.min.y >= o.max.y - Eps) normal = Vector2.up;
            else if (prev.max.y <= o.min.y + Eps) normal = Vector2.down;
            else if (prev.max.x <= o.min.x + Eps) normal = Vector2.left;
            else if (prev.min.x >= o.max.x - Eps) normal = Vector2.right;
            else
            {
                // Already inside: leave by the shallowest side.
                float up = o.max.y - cur.min.y, down = cur.max.y - o.min.y, left = cur.max.x - o.min.x, right = o.max.x - cur.min.x;
                float m = Math.Min(Math.Min(up, down), Math.Min(left, right));
                normal = m == up ? Vector2.up : m == down ? Vector2.down : m == left ? Vector2.left : Vector2.right;
            }
            Vector2 push, point;
            Vector2 v = body.linearVelocity;
            if (normal.y > 0) { push = new Vector2(0, o.max.y - cur.min.y); point = new Vector2(Mathf.Clamp(cur.center.x, o.min.x, o.max.x), o.max.y); if (v.y < 0) v.y = 0; }
            else if (normal.y < 0) { push = new Vector2(0, o.min.y - cur.max.y); point = new Vector2(Mathf.Clamp(cur.center.x, o.min.x, o.max.x), o.min.y); if (v.y > 0) v.y = 0; }
            else if (normal.x < 0) { push = new Vector2(o.min.x - cur.max.x, 0); point = new Vector2(o.min.x, Mathf.Clamp(cur.center.y, o.min.y, o.max.y)); if (v.x > 0) v.x = 0; }
            else { push = new Vector2(o.max.x - cur.min.x, 0); point = new Vector2(o.max.x, Mathf.Clamp(cur.center.y, o.min.y, o.max.y)); if (v.x < 0) v.x = 0; }
            body.linearVelocity = v;
            body.transform.position += (Vector3)push;
            body.contacts.Add(new ContactPoint2D { point = point, normal = normal, collider = other });
        }

        private static void SendTriggers(Collider2D[] colliders)
        {
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D a in colliders)
            {
                Rigidbody2D body = a.attachedRigidbody;
                if (body == null) continue;
                foreach (Collider2D b in colliders)
                {
                    if (a == b || !(a.isTrigger || b.isTrigger) || b.attachedRigidbody == body || !Overlap(a.bounds, b.bounds)) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            }
            foreach ((Collider2D a, Collider2D b) in now.Where(p => !overlaps.Contains(p)).ToArray()) Message("OnTriggerEnter2D", a, b);
            foreach ((Collider2D a, Collider2D b) in overlaps.Where(p => !now.Contains(p)).ToArray())
            {
                if (Live(a) && Live(b)) Message("OnTriggerExit2D", a, b);
            }
            overlaps = now;
        }

        private static bool Live(Collider2D c) => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy;

        private static void Message(string message, Collider2D a, Collider2D b)
        {
            foreach (MonoBehaviour m in a.gameObject.GetComponents<MonoBehaviour>()) if (m.awakened) Engine.Send(m, message, b);
            foreach (MonoBehaviour m in b.gameObject.GetComponents<MonoBehaviour>()) if (m.awakened) Engine.Send(m, message, a);
        }
    }
}
