// Stand-in for the Unity engine (UnityEngine): colliders with real ray tests (box, mesh) and Physics.Raycast; no physics engine.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public int triangleIndex;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>The nearest hit along the ray within maxDistance (world units).</summary>
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit { triangleIndex = -1 };
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin);
            var local = new Ray(o, toLocal.MultiplyVector(ray.direction));
            float t;
            int tri;
            if (!LocalRaycast(local, out t, out tri)) return false;
            Vector3 p = transform.localToWorldMatrix.MultiplyPoint3x4(local.GetPoint(t));
            float d = Vector3.Distance(ray.origin, p);
            if (d > maxDistance) return false;
            hit = new RaycastHit { collider = this, point = p, distance = d, triangleIndex = tri };
            return true;
        }

        internal virtual bool LocalRaycast(Ray ray, out float t, out int triangle) { t = 0; triangle = -1; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool LocalRaycast(Ray ray, out float t, out int triangle)
        {
            triangle = -1;
            return new Bounds(center, size).IntersectRay(ray, out t);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        [System.NonSerialized] Vector3[] boundsOf;
        [System.NonSerialized] Bounds box;

        /// <summary>Ray-triangle tests (both faces) against every triangle of the mesh.</summary>
        internal override bool LocalRaycast(Ray ray, out float t, out int triangle)
        {
            t = float.PositiveInfinity;
            triangle = -1;
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.m_vertices;
            if (!ReferenceEquals(v, boundsOf))
            {
                box = Mesh.BoundsOf(v);
                box.extents += Vector3.one * 1e-3f; // a margin for rounding
                boundsOf = v;
            }
            if (!box.IntersectRay(ray)) return false;
            int[] tris = sharedMesh.m_triangles;
            Vector3 dir = ray.direction;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                Vector3 p = Vector3.Cross(dir, e2);
                float det = Vector3.Dot(e1, p);
                // Triangles are hit from either side here, while Unity's mesh-collider raycasts
                // skip back faces by default.
                if (det > -1e-9f && det < 1e-9f) continue;
                float inv = 1 / det;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(dir, q) * inv;
                if (w < 0 || u + w > 1) continue;
                float d = Vector3.Dot(e2, q) * inv;
                if (d >= 0 && d < t) { t = d; triangle = i / 3; }
            }
            return triangle >= 0;
        }
    }

    public static class Physics
    {
        /// <summary>The nearest hit among the enabled colliders of active objects (layerMask selects layers).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance = Mathf.Infinity, int layerMask = -1)
        {
            hit = new RaycastHit();
            bool any = false;
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                var c = (Collider)o;
                RaycastHit h;
                // The default mask of -1 keeps every layer, whereas Unity's default
                // (Physics.DefaultRaycastLayers) leaves out the Ignore Raycast layer.
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out h, distance) && (!any || h.distance < hit.distance))
                {
                    hit = h;
                    any = true;
                }
            }
            return any;
        }
    }
}
