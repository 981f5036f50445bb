// Stand-in for UnityEngine physics: colliders with real shapes (a sphere; a box; a mesh collider as its mesh's bounds, or a unit box), placed by their transform's position, rotation and lossy scale, and how deep two of them overlap.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        static Collider()
        {
            EngineLoop.Resetting += () => all.Clear();
        }

        public Collider()
        {
            all.Add(this);
        }

        [field: SerializeField]
        public bool enabled { get; set; } = true;

        [field: SerializeField]
        public bool isTrigger { get; set; }

        // Counted by physics: enabled, on an active object in a scene.
        internal bool Live => enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        // The Rigidbody on this object or a parent, as Unity attaches it.
        internal Rigidbody Body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            return Shape().ClosestPoint(position);
        }

        internal virtual Shape Shape()
        {
            return global::UnityEngine.Shape.Box(transform, Vector3.zero, Vector3.one);
        }
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField]
        public Vector3 center { get; set; }

        [field: SerializeField]
        public float radius { get; set; } = 0.5f;

        internal override Shape Shape()
        {
            Vector3 scale = transform.lossyScale;
            float largest = Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            return new Shape { sphere = true, center = transform.TransformPoint(center), rotation = transform.rotation, radius = radius * largest };
        }
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField]
        public Vector3 center { get; set; }

        [field: SerializeField]
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape Shape()
        {
            return global::UnityEngine.Shape.Box(transform, center, size);
        }
    }

    public class MeshCollider : Collider
    {
        /// <summary>
        /// Here the mesh is read from the MeshFilter on the same object on every query and stands
        /// as the box of its vertex bounds, or a unit box when there are no vertices, unlike Unity,
        /// whose MeshCollider keeps its own sharedMesh and collides with its triangles or convex
        /// hull.
        /// </summary>
        internal override Shape Shape()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Vector3[] vertices = filter != null && filter.sharedMesh != null ? filter.sharedMesh.vertices : new Vector3[0];
            if (vertices.Length == 0) return base.Shape();
            Vector3 min = vertices[0];
            Vector3 max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            return global::UnityEngine.Shape.Box(transform, (min + max) / 2f, max - min);
        }
    }

    // A collider's shape in the world: a sphere (center, radius) or a box (center, rotation, half extents).
    internal struct Shape
    {
        public bool sphere;
        public Vector3 center;
        public Quaternion rotation;
        public Vector3 half;
        public float radius;

        public static Shape Box(Transform transform, Vector3 center, Vector3 size)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 half = Vector3.Scale(size / 2f, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            return new Shape { center = transform.TransformPoint(center), rotation = transform.rotation, half = half };
        }

        // The largest distance from the center to the surface.
        public float Reach => sphere ? radius : half.magnitude;

        public Vector3 ClosestPoint(Vector3 point)
        {
            if (sphere)
            {
                Vector3 away = point - center;
                return away.magnitude <= radius ? point : center + away.normalized * radius;
            }
            Vector3 local = Quaternion.Inverse(rotation) * (point - center);
            local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return center + rotation * local;
        }

        // Touching counts as overlapping.
        public bool Overlaps(Shape other)
        {
            return Penetration(other, out _) >= 0f;
        }

        // How deep this shape reaches into the other (0 where they touch, below 0 where they are apart), and the shortest
        // way out of it for this shape: sphere-sphere along the centres, sphere-box from the box's nearest point (or its
        // nearest face when the centre is inside), box-box along the axis of least overlap.
        public float Penetration(Shape other, out Vector3 outward)
        {
            if (sphere && other.sphere)
            {
                Vector3 between = center - other.center;
                outward = between.magnitude > 1e-6f ? between.normalized : Vector3.up;
                return radius + other.radius - between.magnitude;
            }
            if (!sphere && other.sphere)
            {
                float depth = other.Penetration(this, out Vector3 back);
                outward = -back;
                return depth;
            }
            if (sphere)
            {
                Vector3 away = center - other.ClosestPoint(center);
                if (away.magnitude > 1e-6f)
                {
                    outward = away.normalized;
                    return radius - away.magnitude;
                }
                Vector3 local = Quaternion.Inverse(other.rotation) * (center - other.center);
                int nearest = 0;
                for (int i = 1; i < 3; i++)
                {
                    if (other.half[i] - Mathf.Abs(local[i]) < other.half[nearest] - Mathf.Abs(local[nearest])) nearest = i;
                }
                Vector3 face = Vector3.zero;
                face[nearest] = local[nearest] < 0f ? -1f : 1f;
                outward = other.rotation * face;
                return other.half[nearest] - Mathf.Abs(local[nearest]) + radius;
            }
            Vector3[] mine = Axes();
            Vector3[] theirs = other.Axes();
            List<Vector3> axes = new List<Vector3>(mine);
            axes.AddRange(theirs);
            foreach (Vector3 a in mine)
            {
                foreach (Vector3 b in theirs)
                {
                    axes.Add(Vector3.Cross(a, b));
                }
            }
            Vector3 apart = center - other.center;
            float least = Mathf.Infinity;
            outward = Vector3.up;
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude < 1e-8f) continue;
                Vector3 unit = axis.normalized;
                float along = Vector3.Dot(apart, unit);
                float overlap = Extent(unit, mine) + other.Extent(unit, theirs) - Mathf.Abs(along);
                if (overlap < least)
                {
                    least = overlap;
                    outward = along < 0f ? -unit : unit;
                }
            }
            return least;
        }

        private Vector3[] Axes()
        {
            return new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
        }

        // Half the box's length along the axis, given the box's own axes.
        private float Extent(Vector3 axis, Vector3[] axes)
        {
            return half.x * Mathf.Abs(Vector3.Dot(axes[0], axis)) + half.y * Mathf.Abs(Vector3.Dot(axes[1], axis))
                + half.z * Mathf.Abs(Vector3.Dot(axes[2], axis));
        }

        // The ray's first entry into the shape grown by grow (a box cast's half extents), within maxDistance. A ray
        // that starts inside the shape does not hit it, as in Unity.
        public bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, Vector3 grow, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float distance;
            Vector3 normal;
            if (sphere)
            {
                // A box cast against a sphere uses a sphere grown by the box's largest half
                // extent, which can hit earlier or later than Unity's exact box sweep.
                float r = radius + Mathf.Max(grow.x, Mathf.Max(grow.y, grow.z));
                Vector3 m = origin - center;
                float b = Vector3.Dot(m, direction);
                float c = Vector3.Dot(m, m) - r * r;
                float disc = b * b - c;
                if (c <= 0f || b > 0f || disc < 0f) return false;
                distance = -b - Mathf.Sqrt(disc);
                normal = (origin + direction * distance - center).normalized;
            }
            else
            {
                Quaternion inverse = Quaternion.Inverse(rotation);
                Vector3 o = inverse * (origin - center);
                Vector3 d = inverse * direction;
                // The cast box's half extents are added along this box's own axes, as if the cast
                // box were turned with it; Unity sweeps the cast box at the orientation it is
                // given, so hits on turned boxes can differ.
                Vector3 h = half + grow;
                float near = float.NegativeInfinity;
                float far = float.PositiveInfinity;
                int axis = 0;
                float side = 0f;
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(d[i]) < 1e-9f)
                    {
                        if (Mathf.Abs(o[i]) > h[i]) return false;
                        continue;
                    }
                    float t1 = (-h[i] - o[i]) / d[i];
                    float t2 = (h[i] - o[i]) / d[i];
                    if (t1 > t2)
                    {
                        (t1, t2) = (t2, t1);
                    }
                    if (t1 > near)
                    {
                        near = t1;
                        axis = i;
                        side = d[i] > 0f ? -1f : 1f;
                    }
                    far = Mathf.Min(far, t2);
                }
                if (near < 0f || near > far) return false;
                distance = near;
                Vector3 face = Vector3.zero;
                face[axis] = side;
                normal = rotation * face;
                // The top face is mapped 0..1 across x and z, as a ground plane's UVs.
                Vector3 local = o + d * distance;
                // Unity fills textureCoord only for hits on a MeshCollider, from the mesh's UVs;
                // here only a box's top face gets one, worked out from where the hit lies across
                // that face.
                if (axis == 1 && side > 0f)
                {
                    hit.textureCoord = new Vector2(h.x > 0f ? (local.x + h.x) / (2f * h.x) : 0.5f, h.z > 0f ? (local.z + h.z) / (2f * h.z) : 0.5f);
                }
            }
            if (distance > maxDistance) return false;
            hit.distance = distance;
            hit.normal = normal;
            hit.point = grow == Vector3.zero ? origin + direction * distance : ClosestPoint(origin + direction * distance);
            return true;
        }
    }

    public class Collision
    {
        public Collision(Collider collider)
        {
            this.collider = collider;
        }

        public Collider collider { get; }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }
}
