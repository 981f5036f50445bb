// Stand-in for UnityEngine physics: colliders keep their shape settings; queries hit nothing (no physics world here) and collisions are raised only by whoever drives the loop.
namespace UnityEngine
{
    public class Collider : Component
    {
        [field: SerializeField]
        public bool enabled { get; set; } = true;

        [field: SerializeField]
        public bool isTrigger { get; set; }

        public Vector3 ClosestPoint(Vector3 position)
        {
            // No shapes are kept: the collider's centre stands for its surface.
            return transform.position;
        }
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField]
        public float radius { get; set; } = 0.5f;
    }

    public class BoxCollider : Collider
    {
    }

    public class MeshCollider : Collider
    {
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

    public struct Ray
    {
        private Vector3 towards;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            towards = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get { return towards; }
            set { towards = value.normalized; }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Vector2 textureCoord { get; set; }

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }

    public struct PhysicsScene
    {
        public bool Simulate(float step)
        {
            return true;
        }
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = -5;

        static Physics()
        {
            EngineLoop.Resetting += () => gravity = new Vector3(0f, -9.81f, 0f);
        }

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return false;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return new Collider[0];
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
        {
            return 0;
        }
    }
}
