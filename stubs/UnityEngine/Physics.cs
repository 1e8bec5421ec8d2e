// Stand-in for the Unity engine: plain axis-aligned box physics (2D triggers and bodies, 3D raycasts and a character controller).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public class Collider2D : Behaviour
    {
        private Vector2 _Offset;
        private bool _IsTrigger;

        public Vector2 offset { get => _Offset; set => _Offset = value; }
        public bool isTrigger { get => _IsTrigger; set => _IsTrigger = value; }

        // Rotation is ignored: the box is the transform's position plus the offset, scaled by lossyScale.
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 p = transform.position;
                Vector2 size = LocalSize;
                return new Bounds(new Vector3(p.x + _Offset.x * s.x, p.y + _Offset.y * s.y, p.z),
                    new Vector3(MathF.Abs(size.x * s.x), MathF.Abs(size.y * s.y), 0f));
            }
        }

        internal virtual Vector2 LocalSize => Vector2.zero;

        internal bool IsLive => enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 _Size = new Vector2(1f, 1f);

        public Vector2 size { get => _Size; set => _Size = value; }

        internal override Vector2 LocalSize => _Size;
    }

    public class Rigidbody2D : Component
    {
        // Mass is 1, so a force is an acceleration and an impulse a change of velocity.
        private Vector2 _Velocity;
        private Vector2 _Force;
        private Vector2? _MoveTarget;

        public Vector2 linearVelocity { get { return _Velocity; } set { _Velocity = value; } }

        public void MovePosition(Vector2 position)
        {
            _MoveTarget = position;
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                _Velocity += force;
            }
            else
            {
                _Force += force;
            }
        }

        // A pending MovePosition wins over the velocity for that step, as for a body driven by its script.
        internal void Step(float dt)
        {
            _Velocity += _Force * dt;
            _Force = Vector2.zero;
            Vector3 p = transform.position;
            Vector2 to = _MoveTarget ?? new Vector2(p.x + _Velocity.x * dt, p.y + _Velocity.y * dt);
            _MoveTarget = null;
            transform.position = new Vector3(to.x, to.y, p.z);
        }
    }

    public static partial class Physics2D
    {
        // Pairs of colliders that overlapped in the last step, so OnTriggerEnter2D fires only when they start to.
        private static HashSet<(Collider2D, Collider2D)> _Touching = new HashSet<(Collider2D, Collider2D)>();

        public static Collider2D OverlapCircle(Vector2 point, float radius)
        {
            Collider2D best = null;
            foreach (Collider2D c in Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None))
            {
                if (!c.IsLive)
                {
                    continue;
                }
                Bounds b = c.bounds;
                float dx = point.x - Math.Clamp(point.x, b.min.x, b.max.x);
                float dy = point.y - Math.Clamp(point.y, b.min.y, b.max.y);
                if (dx * dx + dy * dy <= radius * radius && (best == null || c.transform.position.z < best.transform.position.z))
                {
                    best = c;
                }
            }
            return best;
        }

        static partial void StepInternal(float dt)
        {
            foreach (Rigidbody2D body in Object.FindObjectsByType<Rigidbody2D>(FindObjectsSortMode.None))
            {
                body.Step(dt);
            }

            // Each collider's box and body are found once per step, not once per pair.
            var live = new List<(Collider2D Collider, Bounds Box, Rigidbody2D Body)>();
            foreach (Collider2D c in Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None))
            {
                if (c.IsLive)
                {
                    live.Add((c, c.bounds, c.GetComponentInParent<Rigidbody2D>()));
                }
            }
            var touching = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    var (a, boxA, ra) = live[i];
                    var (b, boxB, rb) = live[j];
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger))
                    {
                        continue;
                    }
                    if ((ra == null && rb == null) || (ra != null && ra == rb) || !Overlap2D(boxA, boxB))
                    {
                        continue;
                    }
                    touching.Add((a, b));
                    // The search order may change between steps, so the pair is looked up both ways round.
                    if (!_Touching.Contains((a, b)) && !_Touching.Contains((b, a)))
                    {
                        entered.Add((a, b));
                    }
                }
            }
            _Touching = touching;

            foreach (var (a, b) in entered)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        private static bool Overlap2D(Bounds a, Bounds b)
        {
            return a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y;
        }

        private static void SendTrigger(Collider2D self, Collider2D other)
        {
            if (self == null || !self.gameObject.activeInHierarchy)
            {
                return;
            }
            // Disabled scripts get the message too, as in Unity.
            foreach (MonoBehaviour mb in self.gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = FindTriggerMethod(mb.GetType());
                if (m == null)
                {
                    continue;
                }
                // A throwing handler is logged and the other handlers and pairs still get theirs.
                try
                {
                    m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, new object[] { other }, null);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        // Walks up the type chain so a private handler in a base class is found too.
        private static MethodInfo FindTriggerMethod(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, new[] { typeof(Collider2D) }, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        private Vector3 _Center;
        private Vector3 _Size = new Vector3(1f, 1f, 1f);

        public Vector3 center { get => _Center; set => _Center = value; }
        public Vector3 size { get => _Size; set => _Size = value; }

        // Rotation is ignored: an axis-aligned box around position + center, scaled by lossyScale.
        internal void WorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.position + new Vector3(_Center.x * s.x, _Center.y * s.y, _Center.z * s.z);
            Vector3 e = new Vector3(MathF.Abs(_Size.x * s.x), MathF.Abs(_Size.y * s.y), MathF.Abs(_Size.z * s.z)) * 0.5f;
            min = c - e;
            max = c + e;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // Slab test against every active box; a box that holds the origin is not hit, as in Unity.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            bool found = false;
            foreach (BoxCollider box in Object.FindObjectsByType<BoxCollider>(FindObjectsSortMode.None))
            {
                box.WorldBox(out Vector3 min, out Vector3 max);
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (MathF.Abs(d[i]) < 1e-8f)
                    {
                        miss = origin[i] < min[i] || origin[i] > max[i];
                        continue;
                    }
                    float t1 = (min[i] - origin[i]) / d[i], t2 = (max[i] - origin[i]) / d[i];
                    if (t1 > t2)
                    {
                        (t1, t2) = (t2, t1);
                    }
                    if (t1 > near)
                    {
                        near = t1;
                        axis = i;
                    }
                    far = MathF.Min(far, t2);
                    miss = near > far;
                }
                if (miss || axis < 0 || near < 0f || near > maxDistance || (found && near >= hitInfo.distance))
                {
                    continue;
                }
                Vector3 n = Vector3.zero;
                n[axis] = -MathF.Sign(d[axis]);
                hitInfo = new RaycastHit { point = origin + d * near, normal = n, distance = near, collider = box };
                found = true;
            }
            return found;
        }
    }

    public class CharacterController : Collider
    {
        private float _Height = 2f;
        private float _Radius = 0.5f;
        private bool _IsGrounded;

        public float height { get => _Height; set => _Height = value; }
        public float radius { get => _Radius; set => _Radius = value; }
        public bool isGrounded => _IsGrounded;

        // The controller is a box of radius*2 x height x radius*2 around its position; it sweeps along x, z
        // and y in turn and stops at the face of the first box in its way.
        public CollisionFlags Move(Vector3 motion)
        {
            var boxes = new List<(Vector3 min, Vector3 max)>();
            foreach (BoxCollider box in Object.FindObjectsByType<BoxCollider>(FindObjectsSortMode.None))
            {
                if (box.gameObject != gameObject)
                {
                    box.WorldBox(out Vector3 min, out Vector3 max);
                    boxes.Add((min, max));
                }
            }
            Vector3 half = new Vector3(_Radius, _Height * 0.5f, _Radius);
            Vector3 p = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            foreach (int axis in new[] { 0, 2, 1 })
            {
                float d = motion[axis], allowed = d;
                if (d == 0f)
                {
                    continue;
                }
                foreach (var (min, max) in boxes)
                {
                    if (!Across(p - half, p + half, min, max, axis))
                    {
                        continue;
                    }
                    // Only boxes ahead count; one the controller already stands in does not hold it.
                    if (d > 0f && min[axis] >= p[axis] + half[axis] - Eps)
                    {
                        allowed = MathF.Max(0f, MathF.Min(allowed, min[axis] - p[axis] - half[axis]));
                    }
                    else if (d < 0f && max[axis] <= p[axis] - half[axis] + Eps)
                    {
                        allowed = MathF.Min(0f, MathF.Max(allowed, max[axis] - p[axis] + half[axis]));
                    }
                }
                if (allowed != d)
                {
                    flags |= axis != 1 ? CollisionFlags.Sides : d > 0f ? CollisionFlags.Above : CollisionFlags.Below;
                }
                p[axis] += allowed;
            }
            transform.position = p;
            _IsGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        private const float Eps = 1e-4f;

        // Overlap on the two axes other than the one moved along; a margin keeps touching faces apart.
        private static bool Across(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax, int axis)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i != axis && (amin[i] >= bmax[i] - Eps || amax[i] <= bmin[i] + Eps))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
