/*
 * Pulls or pushes nearby rigidbodies relative to this object's position. Update rescans a sphere
 * of the given radius every checkInterval seconds and rebuilds objectsWithinRange, and FixedUpdate
 * moves each listed body by a step that shrinks linearly to zero at the sphere's edge. A body with
 * a Bolt entity is moved only on the server or by its controller or owner, and a body without one
 * is moved on every peer. Start finds and plays the particle system once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Magnet : Saveable_Entity
{
    // Start is called before the first frame update
    void Start()
    {
        InitParticleSystem();
       
    }

    private void FixedUpdate()
    {
        MoveCurrentObjects();
       
 
    }

    private void Update()
    {
        // Between scans the list keeps the last scan's bodies, so a body that has left the sphere
        // is still moved until the next scan.
        timer += Time.deltaTime;

        if (timer >= checkInterval)
        {
            CheckRange();
            timer = 0f;
        }

        if(magnetType != currentType)
        {
            currentType = magnetType;
        }
    }

    private void CheckRange()
    {
        // The layer mask's Variable is cast to an int bitmask, so only colliders on those layers
        // come back.
        Collider[] colliders = Physics.OverlapSphere(transform.position, radius, (int)layerMask.Variable);
        // Every scan rebuilds the list, so an empty scan leaves no bodies affected.
        objectsWithinRange.Clear();

        for (int i = 0; i < colliders.Length; i++)
        {
            // Colliders without a Rigidbody are ignored; the networked entity, if any, is looked
            // up on the rigidbody's object.
            var controller = colliders[i].GetComponent<Rigidbody>();
            if (controller != null)
            {
                var newObj = new ObjectWithingRange(controller);
                newObj.entity = controller.GetComponent<BoltEntity>();

                if (controller != null && !objectsWithinRange.Contains(newObj))
                {
                    objectsWithinRange.Add(newObj);
                }
            }

        }
    }

    private void MoveCurrentObjects()
    {
        for (int i = 0; i < objectsWithinRange.Count; i++)
        {

            // A positive magnet aims from the body to the magnet and pulls; a negative one flips
            // the vector and pushes.
            Vector3 dir = transform.position - objectsWithinRange[i].rigidbody.position;
            if (magnetType == MagnetType.Negative)
            {
                dir = objectsWithinRange[i].rigidbody.position - transform.position;
            }
            // Falloff is 1 at the centre and 0 at the radius, e.g. radius 4 and a body 1 unit away
            // gives 1 - 1/4 = 0.75; beyond 4 units the clamp gives 0.
            float distance = 1 - (Mathf.Clamp(dir.magnitude, 0, radius) / radius);
            if (objectsWithinRange[i].entity != null)
            {
                if (objectsWithinRange[i].entity.IsControllerOrOwner || BoltNetwork.IsServer)
                {
                    // Step per physics tick is fixedDeltaTime * magnetStrength * falloff, e.g.
                    // 0.02 * 2 * 0.75 = 0.03 units toward or away from the magnet.
                    objectsWithinRange[i].rigidbody.MovePosition(objectsWithinRange[i].rigidbody.position + dir.normalized * Time.fixedDeltaTime * magnetStrength * distance);
                }
            }
            else
            {
                if (objectsWithinRange[i].entity == null)
                {
                    objectsWithinRange[i].rigidbody.MovePosition(objectsWithinRange[i].rigidbody.position + dir.normalized * Time.fixedDeltaTime * magnetStrength * distance);
                }
            }
        }

    }

    private void InitParticleSystem()
    {
        // If none is assigned, it falls back to the first ParticleSystem found on this object or
        // its children.
        if (magneticParticles == null) magneticParticles = GetComponentInChildren<ParticleSystem>();
        magneticParticles.Play();
    }

    public enum MagnetType { Positive, Negative }
    public MagnetType magnetType;
    private MagnetType currentType;

    [SerializeField]
    private LayermaskVariable layerMask;

    public float magnetStrength = 2f;
    public float radius = 4f;
    private float currentRadius = 4f;
    public float checkInterval = 1f;
    private float timer;

    [Space]
    [SerializeField]
    List<ObjectWithingRange> objectsWithinRange = new List<ObjectWithingRange>();

    public class ObjectWithingRange
    {
        public Rigidbody rigidbody;
        public BoltEntity entity;

        public ObjectWithingRange(Rigidbody rbody)
        {
            rigidbody = rbody;
        }
    }

    ParticleSystem magneticParticles;


    /// <summary>
    /// Editor gizmo: a blue sphere for a positive magnet, red for a negative one, drawn at the scan
    /// radius.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (magnetType == MagnetType.Positive)
        {
            Gizmos.color = Color.blue;
            
        }
        else
        {
            Gizmos.color = Color.red;

        }

        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
