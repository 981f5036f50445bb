// Stand-in for Bolt lag compensation: a hitbox is a sphere on its object; no hitbox history is kept, so an overlap finds the hitboxes that reach into the sphere where they are now.
using System.Collections.Generic;
using UnityEngine;

public class BoltHitboxBody : MonoBehaviour
{
}

public class BoltHitbox : MonoBehaviour
{
    // The hitbox's sphere, in the object's space.
    public Vector3 center;
    public float radius;
}

namespace Bolt.LagCompensation
{
    public class BoltPhysicsHit
    {
        public BoltHitboxBody body;
        public BoltHitbox hitbox;
        public float distance;
    }

    public class BoltPhysicsHits
    {
        private readonly List<BoltPhysicsHit> hits = new List<BoltPhysicsHit>();

        internal static BoltPhysicsHits Overlap(Vector3 origin, float radius)
        {
            BoltPhysicsHits found = new BoltPhysicsHits();
            foreach (BoltHitbox hitbox in Object.FindObjectsOfType<BoltHitbox>())
            {
                BoltHitboxBody body = hitbox.GetComponentInParent<BoltHitboxBody>();
                float distance = Mathf.Max(0f, Vector3.Distance(hitbox.transform.TransformPoint(hitbox.center), origin) - hitbox.radius);
                if (body != null && distance <= radius)
                {
                    found.hits.Add(new BoltPhysicsHit { body = body, hitbox = hitbox, distance = distance });
                }
            }
            return found;
        }

        public int count
        {
            get { return hits.Count; }
        }

        public BoltPhysicsHit this[int index]
        {
            get { return hits[index]; }
        }
    }
}
