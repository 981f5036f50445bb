// Stand-in for UnityEngine physics: Rigidbody keeps its settings and velocity; forces change the velocity as one physics step would, MovePosition moves the transform, nothing is simulated.
using System;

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
        FreezePositionY = 4,
        FreezeRotationX = 16,
        FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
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
                    velocity += force / mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        public void AddTorque(Vector3 torque)
        {
            angularVelocity += torque * Time.fixedDeltaTime;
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
    }
}
