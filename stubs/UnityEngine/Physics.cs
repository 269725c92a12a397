// Stand-in for Unity's physics and navigation (PhysicsModule, AIModule): box colliders that the game
// places, rays cast against them, and walkable surfaces that NavMesh.SamplePosition snaps to.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public Vector3 size => extents * 2f;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    // Axis-aligned: rotation is not modelled.
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// The box ignores localScale here; Unity scales it by the transform's world scale.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        // Every hit along the ray, in no particular order, as Unity returns them.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (Intersect(origin, dir, c.bounds, out float dist, out Vector3 normal) && dist <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + dir * dist, normal = normal, distance = dist, collider = c });
            }
            return hits.ToArray();
        }

        // Slab test against an axis-aligned box; a ray starting inside does not hit it.
        private static bool Intersect(Vector3 o, Vector3 d, Bounds b, out float dist, out Vector3 normal)
        {
            float tMin = 0f, tMax = float.MaxValue;
            normal = Vector3.zero;
            float[] oa = { o.x, o.y, o.z }, da = { d.x, d.y, d.z }, mn = { b.min.x, b.min.y, b.min.z }, mx = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(da[i]) < 1e-8f)
                {
                    if (oa[i] < mn[i] || oa[i] > mx[i]) { dist = 0; return false; }
                    continue;
                }
                float t1 = (mn[i] - oa[i]) / da[i], t2 = (mx[i] - oa[i]) / da[i];
                float sign = -1f;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; sign = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = new Vector3(i == 0 ? sign : 0, i == 1 ? sign : 0, i == 2 ? sign : 0);
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) { dist = 0; return false; }
            }
            dist = tMin;
            return tMin > 0f;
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
        // Walkable surfaces: a rectangle on the x/z plane at a height.
        private static readonly List<(Rect area, float y)> Surfaces = new List<(Rect, float)>();

        public static void AddWalkableSurface(Rect xzArea, float y) => Surfaces.Add((xzArea, y));

        public static void ClearWalkableSurfaces() => Surfaces.Clear();

        /// <summary>
        /// areaMask is ignored, and the only walkable places are the rectangles added with
        /// AddWalkableSurface; the nearest clamped point within maxDistance wins.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (var (area, y) in Surfaces)
            {
                var p = new Vector3(Mathf.Clamp(sourcePosition.x, area.xMin, area.xMax), y, Mathf.Clamp(sourcePosition.z, area.yMin, area.yMax));
                float d = Vector3.Distance(p, sourcePosition);
                if (d <= maxDistance && d < best)
                {
                    best = d;
                    hit = new NavMeshHit { position = p, distance = d, hit = true };
                }
            }
            return hit.hit;
        }
    }
}

namespace UnityEngine.UI
{
    // A canvas's click receiver; the plug-in only switches it off and on.
    public class GraphicRaycaster : Behaviour { }
}
