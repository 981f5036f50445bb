// Stand-in for Bolt lag compensation: hitboxes are not simulated, so overlap queries return no hits.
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
