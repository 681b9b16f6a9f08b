// Stands in for Unity's physics and movement (UnityEngine: Physics, Collider, SphereCollider, RaycastHit,
// CharacterController; UnityEngine.AI: NavMeshAgent). Queries test the sphere colliders of active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every query rebuilds world-space spheres from the engine's collider list and drops destroyed
    /// colliders from that list as it goes. Only SphereCollider shapes on active objects are
    /// tested, so any other collider, such as a CharacterController, is never hit. In Unity,
    /// queries hit every collider shape, including a CharacterController's capsule.
    /// </summary>
    public class Collider : Component
    {
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        internal Collider _collider;
        public Vector3 point;
        public float distance;
        public Collider collider { get { return _collider; } }
    }

    public static class Physics
    {
        struct Sphere
        {
            public Collider collider;
            public Vector3 centre;
            public float radius;
        }

        static readonly List<Sphere> _spheres = new List<Sphere>();

        // The sphere colliders of active objects, in world space: the centre is the transform point of center,
        // the radius grows with the largest absolute lossy scale. One walk up the parents per collider.
        static List<Sphere> Spheres()
        {
            List<Sphere> result = _spheres;
            result.Clear();
            List<Collider> list = Engine._colliders;
            int w = 0;
            for (int i = 0; i < list.Count; i++)
            {
                Collider c = list[i];
                if (c._destroyed) continue;
                list[w++] = c;
                if (!(c is SphereCollider sc)) continue;
                float px = sc.center.x, py = sc.center.y, pz = sc.center.z, sx = 1f, sy = 1f, sz = 1f;
                bool active = true;
                for (Transform t = c._gameObject._transform; t is object; t = t._parent)
                {
                    if (!t._gameObject._activeSelf) { active = false; break; }
                    // p = localPosition + localRotation * (localScale * p), written out.
                    float lx = t._localScale.x, ly = t._localScale.y, lz = t._localScale.z;
                    float vx = px * lx, vy = py * ly, vz = pz * lz;
                    Quaternion q = t._localRotation;
                    float tx = 2f * (q.y * vz - q.z * vy), ty = 2f * (q.z * vx - q.x * vz), tz = 2f * (q.x * vy - q.y * vx);
                    px = vx + q.w * tx + (q.y * tz - q.z * ty) + t._localPosition.x;
                    py = vy + q.w * ty + (q.z * tx - q.x * tz) + t._localPosition.y;
                    pz = vz + q.w * tz + (q.x * ty - q.y * tx) + t._localPosition.z;
                    sx *= lx; sy *= ly; sz *= lz;
                }
                if (!active) continue;
                float s = Math.Max(Math.Abs(sx), Math.Max(Math.Abs(sy), Math.Abs(sz)));
                result.Add(new Sphere { collider = c, centre = new Vector3(px, py, pz), radius = sc.radius * s });
            }
            list.RemoveRange(w, list.Count - w);
            return result;
        }

        // Distance along the ray at which a sphere of radius castRadius first touches the collider sphere, -1 when
        // it misses. As in Unity, a ray misses a collider it starts inside, and a sphere cast reports one it
        // starts overlapping at distance 0.
        static float Cast(Ray ray, float castRadius, Vector3 centre, float r, float maxDistance)
        {
            float rr = r + castRadius;
            float mx = ray.origin.x - centre.x, my = ray.origin.y - centre.y, mz = ray.origin.z - centre.z;
            float c = mx * mx + my * my + mz * mz - rr * rr;
            if (c <= 0f) return castRadius > 0f ? 0f : -1f;
            float b = mx * ray.direction.x + my * ray.direction.y + mz * ray.direction.z;
            if (b > 0f) return -1f;
            float disc = b * b - c;
            if (disc < 0f) return -1f;
            float t = -b - (float)Math.Sqrt(disc);
            return t <= maxDistance ? t : -1f;
        }

        static List<RaycastHit> CastAll(Ray ray, float castRadius, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude < 1e-12f) return hits;
            List<Sphere> spheres = Spheres();
            for (int i = 0; i < spheres.Count; i++)
            {
                Sphere s = spheres[i];
                float t = Cast(ray, castRadius, s.centre, s.radius, maxDistance);
                if (t < 0f) continue;
                Vector3 p = ray.GetPoint(t);
                if (castRadius > 0f) p = t > 0f ? p + (s.centre - p).normalized * castRadius : Vector3.zero;
                hits.Add(new RaycastHit { _collider = s.collider, point = p, distance = t });
            }
            return hits;
        }

        // The nearest hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit h in CastAll(ray, 0f, maxDistance))
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return CastAll(ray, 0f, maxDistance).ToArray(); }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance) { return CastAll(ray, radius, maxDistance).ToArray(); }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var list = new List<Collider>();
            List<Sphere> spheres = Spheres();
            for (int i = 0; i < spheres.Count; i++)
            {
                Sphere s = spheres[i];
                if ((s.centre - position).sqrMagnitude <= (s.radius + radius) * (s.radius + radius)) list.Add(s.collider);
            }
            return list.ToArray();
        }
    }

    public sealed class CharacterController : Collider
    {
        // Moves by speed × deltaTime on the ground plane.
        public bool SimpleMove(Vector3 speed)
        {
            Transform t = transform;
            Vector3 p = t.position;
            p.x += speed.x * Time.deltaTime;
            p.z += speed.z * Time.deltaTime;
            t.position = p;
            // Always returns true, never falls and never stops at colliders. Unity's SimpleMove
            // applies gravity, is blocked by colliders and returns whether the controller is
            // grounded.
            return true;
        }
    }
}

namespace UnityEngine.AI
{
    // Walks straight toward its destination on the ground plane y = 0.
    public sealed class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float radius = 0.5f;
        [NonSerialized] Vector3 _destination;
        [NonSerialized] bool _hasPath;
        [NonSerialized] bool _stopped;

        /// <summary>
        /// Always true here. Unity returns false when the destination cannot be requested.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            _hasPath = true;
            return true;
        }

        public void Stop() { _stopped = true; }
        public void Resume() { _stopped = false; }

        public bool Warp(Vector3 newPosition)
        {
            // Drops the position onto y = 0 and always succeeds. Unity places the agent on the
            // navmesh and returns false when no navmesh is near.
            newPosition.y = 0f;
            transform.position = newPosition;
            _hasPath = false;
            return true;
        }

        internal void Move(float dt)
        {
            if (!_hasPath || _stopped || !isActiveAndEnabled) return;
            Transform t = transform;
            Vector3 p = t.position;
            Vector3 d = _destination - p;
            d.y = 0f;
            float step = speed * dt, dist = d.magnitude;
            if (dist <= step) { p = _destination; _hasPath = false; }
            else
            {
                p = p + d / dist * step;
                t.rotation = Quaternion.LookRotation(d);
            }
            p.y = 0f;
            t.position = p;
        }
    }
}
