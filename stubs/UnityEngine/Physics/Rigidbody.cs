// Stand-in for UnityEngine physics: Rigidbody keeps its settings; forces add up and change the velocity in the next physics step, as in Unity; each fixed step a non-kinematic body of an active object moves by its velocity (gravity and drag first, frozen axes kept) and turns by its angular velocity; pushed out of a solid collider, it loses the velocity that heads back into it; MovePosition moves the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationY = 32,
        FreezeRotationX = 16,
        FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        private static readonly List<Rigidbody> all = new List<Rigidbody>();

        static Rigidbody()
        {
            EngineLoop.Resetting += () => all.Clear();
        }

        // The forces and torques added since the last step, as the velocity they add.
        private Vector3 addedVelocity;
        private Vector3 addedAngularVelocity;

        public Rigidbody()
        {
            all.Add(this);
        }

        [field: SerializeField]
        public Vector3 velocity { get; set; }

        [field: SerializeField]
        public Vector3 angularVelocity { get; set; }

        [field: SerializeField]
        public float mass { get; set; } = 1f;

        [field: SerializeField]
        public float drag { get; set; }

        [field: SerializeField]
        public float maxAngularVelocity { get; set; } = 7f;

        [field: SerializeField]
        public Vector3 centerOfMass { get; set; }

        [field: SerializeField]
        public RigidbodyConstraints constraints { get; set; }

        [field: SerializeField]
        public bool useGravity { get; set; } = true;

        [field: SerializeField]
        public bool isKinematic { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    addedVelocity += force / mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    addedVelocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    addedVelocity += force / mass;
                    break;
                default:
                    addedVelocity += force;
                    break;
            }
        }

        public void AddTorque(Vector3 torque)
        {
            addedAngularVelocity += torque * Time.fixedDeltaTime;
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = position - explosionPosition;
            float distance = away.magnitude;
            if (distance <= explosionRadius)
            {
                AddForce(away.normalized * explosionForce * (1f - distance / explosionRadius));
            }
        }
    
        internal static void MoveAll(float step, int world)
        {
            all.RemoveAll(b => b.destroyed);
            foreach (Rigidbody body in all.ToArray())
            {
                if (body.gameObject != null && body.gameObject.activeInHierarchy && Physics.World(body) == world)
                {
                    // A kinematic body takes no forces.
                    if (!body.isKinematic)
                    {
                        body.Move(step);
                    }
                    body.addedVelocity = Vector3.zero;
                    body.addedAngularVelocity = Vector3.zero;
                }
            }
        }

        private void Move(float step)
        {
            Vector3 v = velocity + addedVelocity;
            if (useGravity)
            {
                v += Physics.gravity * step;
            }
            v *= Mathf.Clamp01(1f - drag * step);
            v = Freeze(v, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
            velocity = v;
            transform.position += v * step;
            Vector3 w = Vector3.ClampMagnitude(angularVelocity + addedAngularVelocity, maxAngularVelocity);
            w = Freeze(w, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
            angularVelocity = w;
            if (w != Vector3.zero)
            {
                transform.rotation = Quaternion.AngleAxis(w.magnitude * step * Mathf.Rad2Deg, w.normalized) * transform.rotation;
            }
        }

        // Pushed out of a solid collider: moved by the push (frozen axes kept), and the part of its velocity that heads
        // back into the collider lost.
        internal void Push(Vector3 by)
        {
            transform.position += Freeze(by, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
            Vector3 back = -by.normalized;
            float heading = Vector3.Dot(velocity, back);
            if (heading > 0f)
            {
                velocity -= back * heading;
            }
        }

        private Vector3 Freeze(Vector3 v, RigidbodyConstraints x, RigidbodyConstraints y, RigidbodyConstraints z)
        {
            return new Vector3((constraints & x) != 0 ? 0f : v.x, (constraints & y) != 0 ? 0f : v.y, (constraints & z) != 0 ? 0f : v.z);
        }
    }
}
