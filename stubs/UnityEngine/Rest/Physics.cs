// Stand-in for Unity's physics: colliders keep their shapes, queries test rays and spheres against the world bounds (AABB) of enabled colliders on active objects; nothing is simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// Tests the collider's world AABB rather than its shape, so rays near a sphere's or
        /// capsule's corners hit here; Unity tests the actual shape.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray, 0f, maxDistance, out hitInfo);

        internal bool Cast(Ray ray, float inflate, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Bounds b = bounds;
            b.Expand(inflate * 2f);
            Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                        return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (Mathf.Min(t1, t2) > enter)
                {
                    enter = Mathf.Min(t1, t2);
                    axis = i;
                }
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            if (axis < 0 || enter > exit || enter < 0f || enter > maxDistance)
                return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            hit = new RaycastHit { m_Collider = this, point = o + d * enter, normal = n, distance = enter };
            return true;
        }

        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBounds(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                Vector3 size = Vector3.one * (2f * radius);
                size[direction] = Mathf.Max(height, 2f * radius);
                return WorldBounds(transform, center, size);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null)
                    return base.bounds;
                Bounds local = sharedMesh.bounds;
                return WorldBounds(transform, local.center, local.size);
            }
        }
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (terrainData == null)
                    return base.bounds;
                Vector3 size = terrainData.size;
                return new Bounds(transform.position + size * 0.5f, size);
            }
        }
    }

    public class Rigidbody : Component
    {
    }

    public class Cloth : Component
    {
        public bool enabled { get; set; } = true;
        public CapsuleCollider[] capsuleColliders { get; set; } = new CapsuleCollider[0];
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool queriesHitTriggers { get; set; } = true;

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return Object.FindObjectsOfType<Collider>().Where(c => c != null && c.enabled && c.gameObject.activeInHierarchy
                && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger));
        }

        private static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            ray = new Ray(ray.origin, ray.direction.normalized);
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, query))
            {
                if (c.Cast(ray, radius, maxDistance, out RaycastHit hit))
                    hits.Add(hit);
            }
            // Hits come back nearest first, so RaycastAll is sorted here; Unity's RaycastAll
            // returns hits in no set order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static bool First(RaycastHit[] hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction).Length > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction).Length > 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction);
    }
}
