// Stand-in for Unity's physics (UnityEngine: colliders as axis-aligned bounds, Physics queries, trigger messages,
// CharacterController) and navigation (UnityEngine.AI: NavMeshAgent walking straight to its destination, NavMesh
// sampling the ground under a point).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AI;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        [SerializeField] private Vector3 m_Center;
        public Vector3 center { get => m_Center; set => m_Center = value; }

        /// <summary>Half size along the local axes, before scale.</summary>
        internal abstract Vector3 LocalExtents { get; }

        internal (Vector3 min, Vector3 max) ComputeBounds()
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 h = Vector3.Scale(LocalExtents, transform.lossyScale);
            Vector3 r = transform.right, u = transform.up, f = transform.forward;
            var ext = new Vector3(
                Math.Abs(r.x * h.x) + Math.Abs(u.x * h.y) + Math.Abs(f.x * h.z),
                Math.Abs(r.y * h.x) + Math.Abs(u.y * h.y) + Math.Abs(f.y * h.z),
                Math.Abs(r.z * h.x) + Math.Abs(u.z * h.y) + Math.Abs(f.z * h.z));
            return (c - ext, c + ext);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalExtents => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// A sphere fills its whole axis-aligned bounding box here for raycasts, overlaps and
        /// triggers, unlike Unity, which tests the true sphere.
        /// </summary>
        internal override Vector3 LocalExtents => new Vector3(radius, radius, radius);
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        internal override Vector3 LocalExtents => new Vector3(radius, Math.Max(radius, height * 0.5f), radius);
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        private const float Skin = 0.01f;

        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        internal override Vector3 LocalExtents => new Vector3(radius, Math.Max(radius, height * 0.5f), radius);

        /// <summary>Moves by motion; a non-trigger collider under the feet stops the fall and grounds the controller.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            // Only ground below the target stops the motion here: walls and ceilings never block
            // it and Sides or Above is never returned, whereas Unity's controller stops at any
            // solid collider and reports the side it hit.
            if (!isActiveAndEnabled) return CollisionFlags.None;
            Vector3 start = transform.position;
            float feetOffset = ComputeBounds().min.y - start.y;
            float oldFeet = start.y + feetOffset;
            Vector3 target = start + motion;
            isGrounded = false;
            foreach (Collider c in Physics.Colliders())
            {
                if (c == this || c.isTrigger) continue;
                var (min, max) = Physics.Bounds(c);
                if (target.x < min.x || target.x > max.x || target.z < min.z || target.z > max.z) continue;
                if (max.y > oldFeet + stepOffset) continue;
                float feet = target.y + feetOffset;
                if (feet <= max.y + Skin)
                {
                    if (feet < max.y) target.y = max.y - feetOffset;
                    isGrounded = true;
                }
            }
            transform.position = target;
            velocity = Time.deltaTime > 0 ? (target - start) / Time.deltaTime : Vector3.zero;
            Physics.ClearCache();
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        private static readonly Dictionary<Collider, (Vector3, Vector3)> _bounds = new Dictionary<Collider, (Vector3, Vector3)>();
        private static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        internal static IEnumerable<Collider> Colliders() =>
            EngineLoop.LiveObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g._components.OfType<Collider>()).Where(c => c.enabled && !c._destroyed);

        /// <summary>Bounds are read from the transforms once and kept until the next sync, as Unity's physics scene does.</summary>
        internal static (Vector3 min, Vector3 max) Bounds(Collider c)
        {
            if (!_bounds.TryGetValue(c, out var b)) _bounds[c] = b = c.ComputeBounds();
            return b;
        }

        internal static void ClearCache() => _bounds.Clear();

        /// <summary>Pushes transform changes to the physics scene.</summary>
        public static void SyncTransforms() => ClearCache();

        private static bool InMask(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        private static bool Touches(Collider c, Vector3 point, float radius)
        {
            var (min, max) = Bounds(c);
            Vector3 closest = Vector3.Max(min, Vector3.Min(max, point));
            return (closest - point).sqrMagnitude <= radius * radius;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            Colliders().Where(c => InMask(c, layerMask) && Touches(c, position, radius)).ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Colliders())
            {
                if (!InMask(c, layerMask)) continue;
                var (min, max) = Bounds(c);
                float near = 0f, far = best;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = axis == 0 ? ray.origin.x : axis == 1 ? ray.origin.y : ray.origin.z;
                    float d = axis == 0 ? ray.direction.x : axis == 1 ? ray.direction.y : ray.direction.z;
                    float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                    float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                    if (Math.Abs(d) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far;
                }
                // A ray that starts inside a box keeps near at 0 and reports a hit at distance 0
                // here, whereas Unity does not detect colliders that contain the ray's origin.
                if (miss || near > best) continue;
                best = near;
                found = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(near), distance = near, collider = c };
            }
            return found;
        }

        /// <summary>Sends OnTriggerEnter once per new overlap of an enabled trigger, to both objects.</summary>
        internal static void RunTriggers()
        {
            // Only OnTriggerEnter is sent and neither object needs a Rigidbody; Unity also sends
            // OnTriggerStay and OnTriggerExit and needs a Rigidbody on one side for any trigger
            // message.
            ClearCache();
            Collider[] all = Colliders().ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider t in all.Where(c => c.isTrigger))
                foreach (Collider o in all)
                {
                    if (o.gameObject == t.gameObject || !t.isActiveAndEnabled || !o.isActiveAndEnabled) continue;
                    var (a0, a1) = Bounds(t);
                    var (b0, b1) = Bounds(o);
                    if (a0.x > b1.x || b0.x > a1.x || a0.y > b1.y || b0.y > a1.y || a0.z > b1.z || b0.z > a1.z) continue;
                    now.Add((t, o));
                    if (_touching.Contains((t, o))) continue;
                    Send(t.gameObject, o);
                    if (!o.isTrigger) Send(o.gameObject, t);
                }
            _touching.Clear();
            _touching.UnionWith(now);
        }

        private static void Send(GameObject go, Collider other)
        {
            foreach (Component c in go._components.ToArray())
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled) EngineLoop.Call(mb, "OnTriggerEnter", other);
        }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
        public float distance { get; internal set; }
        public bool hit { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The walkable point nearest to sourcePosition: the top of a solid collider under it, within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // areaMask is ignored here and the top of any solid collider counts as walkable,
            // whereas Unity only samples NavMesh areas included in the mask.
            hit = default;
            float best = maxDistance;
            foreach (Collider c in Physics.Colliders())
            {
                if (c.isTrigger || c is CharacterController || c.GetComponent<NavMeshAgent>() != null) continue;
                var (min, max) = Physics.Bounds(c);
                if (sourcePosition.x < min.x || sourcePosition.x > max.x || sourcePosition.z < min.z || sourcePosition.z > max.z) continue;
                float d = Math.Abs(sourcePosition.y - max.y);
                if (d > best) continue;
                best = d;
                hit = new NavMeshHit { position = new Vector3(sourcePosition.x, max.y, sourcePosition.z), distance = d, hit = true };
            }
            return hit.hit;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 destination { get; private set; }
        private bool _hasPath;

        public bool isOnNavMesh => isActiveAndEnabled && NavMesh.SamplePosition(transform.position, out _, 0.5f, NavMesh.AllAreas);

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            destination = target;
            _hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            // Always true here and the position is taken as given, whereas Unity's Warp returns
            // false when the point is not on a NavMesh.
            transform.position = newPosition;
            _hasPath = false;
            return true;
        }

        public void Move(Vector3 offset)
        {
            if (isActiveAndEnabled) transform.position += offset;
        }

        /// <summary>Walks straight toward the destination at speed, facing where it goes.</summary>
        private void Update()
        {
            if (isStopped || !_hasPath || Time.deltaTime <= 0f)
            {
                if (isStopped) velocity = Vector3.zero;
                return;
            }
            Vector3 pos = transform.position;
            Vector3 to = destination - pos;
            to.y = 0f;
            float remaining = to.magnitude;
            if (remaining <= 0.001f) { velocity = Vector3.zero; return; }
            float step = Math.Min(speed * Time.deltaTime, remaining);
            Vector3 dir = to.normalized;
            transform.position = pos + dir * step;
            transform.rotation = Quaternion.LookRotation(dir);
            velocity = dir * (step / Time.deltaTime);
        }
    }
}
