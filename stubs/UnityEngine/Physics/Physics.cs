// Stand-in for UnityEngine physics: plain but real. Each fixed step non-kinematic bodies move by their velocity and overlapping colliders raise OnTrigger*/OnCollision* unless the layer collision matrix (IgnoreLayerCollision) leaves their layers out; solid colliders that overlap are pushed apart, the moving side losing the velocity that heads into the other; queries (Raycast, Linecast, BoxCast, OverlapSphere) answer from the colliders of active objects by layer mask. No bounce, friction or joints.
using System.Collections.Generic;

namespace UnityEngine
{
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

    // A physics world: the main one (0), or a scene's own, stepped only by its Simulate.
    public struct PhysicsScene
    {
        private readonly int world;

        internal PhysicsScene(int world)
        {
            this.world = world;
        }

        public bool Simulate(float step)
        {
            Physics.Simulate(step, world);
            return true;
        }
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = -5;

        // How deep solid colliders stay in each other once pushed apart, so that they still touch.
        private const float Skin = 0.001f;

        // The layer collision matrix of the project's settings: the pairs of layers whose colliders raise no contacts.
        private static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        // The pairs of colliders touching after the last step of each world, and whether they touch as triggers.
        private static Dictionary<int, Dictionary<(Collider, Collider), bool>> touching = new Dictionary<int, Dictionary<(Collider, Collider), bool>>();

        static Physics()
        {
            EngineLoop.Resetting += () =>
            {
                gravity = new Vector3(0f, -9.81f, 0f);
                touching.Clear();
                ignoredLayers.Clear();
            };
        }

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredLayers.Add((layer1, layer2));
                ignoredLayers.Add((layer2, layer1));
            }
            else
            {
                ignoredLayers.Remove((layer1, layer2));
                ignoredLayers.Remove((layer2, layer1));
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask, Vector3.zero, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction.normalized, maxDistance, layerMask, Vector3.zero, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction.normalized, maxDistance, layerMask, Vector3.zero, out _);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            return Cast(start, (end - start).normalized, (end - start).magnitude, layerMask, Vector3.zero, out hitInfo);
        }

        // A plain sweep: the ray against each collider grown by the half extents.
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance, int layerMask)
        {
            return Cast(center, direction.normalized, maxDistance, layerMask, halfExtents, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            List<Collider> found = new List<Collider>();
            Shape sphere = new Shape { sphere = true, center = position, radius = radius };
            foreach (Collider collider in Colliders(layerMask))
            {
                if (collider.Shape().Overlaps(sphere)) found.Add(collider);
            }
            return found.ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
        {
            Collider[] found = OverlapSphere(position, radius);
            int count = Mathf.Min(found.Length, results.Length);
            System.Array.Copy(found, results, count);
            return count;
        }

        // The live colliders of a physics world (queries ask the main one) in the layer mask.
        private static List<Collider> Colliders(int layerMask, int world = 0)
        {
            List<Collider> live = new List<Collider>();
            Collider.all.RemoveAll(c => c.destroyed);
            foreach (Collider collider in Collider.all)
            {
                if (collider.Live && (layerMask & (1 << collider.gameObject.layer)) != 0 && World(collider) == world) live.Add(collider);
            }
            return live;
        }

        internal static int World(Component component)
        {
            return SceneManagement.SceneManager.PhysicsWorld(component.transform.root.gameObject.sceneHandle);
        }

        // The nearest collider the ray enters within maxDistance; triggers are hit, as with Unity's default setting.
        private static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Vector3 grow, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (direction == Vector3.zero) return false;
            foreach (Collider collider in Colliders(layerMask))
            {
                if (collider.Shape().Raycast(origin, direction, maxDistance, grow, out RaycastHit hit) && (hitInfo.collider == null || hit.distance < hitInfo.distance))
                {
                    hit.collider = collider;
                    hitInfo = hit;
                }
            }
            return hitInfo.collider != null;
        }

        // One step of a world (the main one each fixed step, after FixedUpdate): bodies move, then the contacts of
        // overlapping colliders are sent.
        internal static void Simulate(float step, int world = 0)
        {
            Rigidbody.MoveAll(step, world);
            List<Collider> live = Colliders(-1, world);
            List<Shape> shapes = live.ConvertAll(c => c.Shape());
            List<Rigidbody> bodies = live.ConvertAll(c => c.Body);
            Dictionary<(Collider, Collider), bool> now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i];
                    Collider b = live[j];
                    Rigidbody bodyA = bodies[i];
                    Rigidbody bodyB = bodies[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Unity's rules: a Rigidbody on one side at least (a moving one for a collision), and none shared.
                    if (bodyA == bodyB || (!trigger && (bodyA == null || bodyA.isKinematic) && (bodyB == null || bodyB.isKinematic))
                        || ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer)))
                    {
                        continue;
                    }
                    if ((shapes[i].center - shapes[j].center).magnitude > shapes[i].Reach + shapes[j].Reach)
                    {
                        continue;
                    }
                    float depth = shapes[i].Penetration(shapes[j], out Vector3 outward);
                    if (depth < 0f)
                    {
                        continue;
                    }
                    if (!trigger)
                    {
                        Separate(live, shapes, bodies, i, j, depth, outward);
                    }
                    (Collider, Collider) pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now[pair] = trigger;
                }
            }
            touching.TryGetValue(world, out Dictionary<(Collider, Collider), bool> before);
            before = before ?? new Dictionary<(Collider, Collider), bool>();
            touching[world] = now;
            foreach (KeyValuePair<(Collider, Collider), bool> contact in now)
            {
                Send(contact.Key, contact.Value, before.ContainsKey(contact.Key) ? "Stay" : "Enter");
            }
            // Colliders that part send their exit; one disabled or destroyed inside another sends none, as in Unity.
            foreach (KeyValuePair<(Collider, Collider), bool> contact in before)
            {
                if (!now.ContainsKey(contact.Key) && contact.Key.Item1.Live && contact.Key.Item2.Live)
                {
                    Send(contact.Key, contact.Value, "Exit");
                }
            }
        }

        // Two solid colliders that overlap are pushed apart along the shortest way out, all the way onto the moving side
        // where the other is static or kinematic, half each where both move; a skin's depth stays, so they still touch
        // (resting on the floor is a collision that stays). No bounce, friction or joints. depth and outward: how deep
        // shape i reaches into shape j, and its way out.
        private static void Separate(List<Collider> live, List<Shape> shapes, List<Rigidbody> bodies, int i, int j, float depth, Vector3 outward)
        {
            depth -= Skin;
            if (depth <= 0f) return;
            bool movesA = bodies[i] != null && !bodies[i].isKinematic;
            bool movesB = bodies[j] != null && !bodies[j].isKinematic;
            float share = movesA && movesB ? 0.5f : 1f;
            if (movesA) bodies[i].Push(outward * depth * share);
            if (movesB) bodies[j].Push(-outward * depth * share);
            for (int k = 0; k < live.Count; k++)
            {
                if (bodies[k] != null && ((movesA && bodies[k] == bodies[i]) || (movesB && bodies[k] == bodies[j])))
                {
                    shapes[k] = live[k].Shape();
                }
            }
        }

        private static void Send((Collider, Collider) pair, bool trigger, string phase)
        {
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            Send(pair.Item1, pair.Item2, message, trigger);
            Send(pair.Item2, pair.Item1, message, trigger);
        }

        // To every script on the collider's object, and on its Rigidbody's object, disabled ones included, as Unity sends them.
        private static void Send(Collider to, Collider other, string message, bool trigger)
        {
            object argument = trigger ? other : new Collision(other);
            Rigidbody body = to.Body;
            foreach (GameObject target in body == null || body.gameObject == to.gameObject ? new[] { to.gameObject } : new[] { to.gameObject, body.gameObject })
            {
                foreach (Component script in target.components.ToArray())
                {
                    if (script is MonoBehaviour && to.Live && other.Live && !script.destroyed)
                    {
                        EngineLoop.SendMessage(script, message, argument);
                    }
                }
            }
        }
    }
}
