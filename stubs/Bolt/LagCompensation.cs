// Stand-in for Bolt lag compensation: no hitbox history is kept, so an overlap finds the hitboxes inside the sphere where they are now.
using System.Collections.Generic;
using UnityEngine;

public class BoltHitboxBody : MonoBehaviour
{
}

public class BoltHitbox : MonoBehaviour
{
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
                float distance = Vector3.Distance(hitbox.transform.position, origin);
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
