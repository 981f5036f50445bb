/*
 * Moves rigidbodies along a chain of conveyor segments. At Start each segment finds nearby
 * segments with an overlap sphere, then picks the one nearest its front point as next and the one
 * nearest its back point as previous. Trigger enter and exit add and remove ConveyorObject
 * entries. An entry a neighbour already tracks is reused, so one object can be shared by
 * overlapping segments. FixedConveyorUpdate moves the entries this segment controls and may adopt
 * entries whose controller was cleared on exit. InitConveyor has to run after Start, because it
 * uses the MaterialScroller fetched there.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConveyorSegment : MonoBehaviour
{
    /// <summary>
    /// Distance to check for neighbour slots
    /// </summary>
    public float checkRadius = 0.8f;

    /// <summary>
    /// Filled only in CheckNeighbours, which runs once from Start, so segments placed later are not
    /// picked up.
    /// </summary>
    private List<ConveyorSegment> neighbours = new List<ConveyorSegment>();

    /// <summary>
    /// Entries for rigidbodies currently inside this segment's trigger. The same ConveyorObject can
    /// sit in several segments' lists at once, and only the segment that is its controller moves
    /// it.
    /// </summary>
    private List<ConveyorObject> conveyorObjects = new List<ConveyorObject>();

    public List<ConveyorObject> ConveyorObjects => conveyorObjects;

    /// <summary>
    /// Neighbour closest to the point in front of this segment
    /// </summary>
    public ConveyorSegment NextSegment
    {
        get => nextSegment;
    }
    private ConveyorSegment nextSegment;

    /// <summary>
    /// Neighbour closest to the point behind this segment
    /// </summary>
    public ConveyorSegment PrevSegment
    {
        get => prevSegment;
    }
    private ConveyorSegment prevSegment;

    /// <summary>
    /// Used both for the neighbour overlap search and for the layer test on objects entering the
    /// trigger.
    /// </summary>
    [SerializeField] private LayermaskVariable layerMask;

    /// <summary>
    /// Conveyor's speed
    /// </summary>
    public float speed = 4f;

    /// <summary>
    /// Hide Gizmos?
    /// </summary>
    public bool debugHideGizmos = true;

    private MaterialScroller materialScroller;

    private bool ready = false;
    public bool Ready => ready;

    /// <summary>
    /// Speed is halved for the texture scroll, so the default speed of 4 scrolls the material at 2.
    /// </summary>
    private void Start()
    {
        CheckNeighbours();
        materialScroller = GetComponent<MaterialScroller>();
        materialScroller.ScrollSpeed = speed / 2;
    }

    /// <summary>
    /// Also gates tanks: until ready is set, OnTriggerEnter ignores colliders that carry a
    /// TankBehaviour.
    /// </summary>
    public void InitConveyor()
    {
        materialScroller.enabled = true;
        ready = true;
    }

    private void CheckNeighbours()
    {
        ConveyorSegment conveyor = null;
        foreach (Collider hit in Physics.OverlapSphere(transform.position, checkRadius, (int)layerMask.Variable))
        {
            conveyor = hit.GetComponent<ConveyorSegment>();
            if (conveyor != null && conveyor != this)
            {
                neighbours.Add(conveyor);
            }
        }

        // Starting at 10 means any neighbour closer than 10 units to the front or back point can
        // win, so a single neighbour in that range becomes both next and previous.
        float smallestNextDistance = 10;
        float smallestPreviousDistance = 10;

        for (int i = 0; i < neighbours.Count; i++)
        {
            // The front and back points lie one unit along transform.forward on either side of the
            // centre. A neighbour centred one unit ahead scores 0 for next and 2 for previous.
            float nextDistance = Vector3.Distance(transform.forward + transform.position, neighbours[i].transform.position);
            float previousDistance = Vector3.Distance(transform.forward * -1 + transform.position, neighbours[i].transform.position);

            if (nextDistance < smallestNextDistance)
            {
                smallestNextDistance = nextDistance;
                nextSegment = neighbours[i];
            }

            if (previousDistance < smallestPreviousDistance)
            {
                smallestPreviousDistance = previousDistance;
                prevSegment = neighbours[i];
            }
        }
    }

    /// <summary>
    /// Not a Unity message, so it only runs when another component calls it. Entries whose
    /// rigidbody is gone or inactive are dropped, entries controlled here move at this segment's
    /// speed, and orphans with no controller are checked for adoption.
    /// </summary>
    public void FixedConveyorUpdate()
    {
        if (conveyorObjects.Count <= 0)
            return;

        for (int i = 0; i < conveyorObjects.Count; i++)
        {
            if (conveyorObjects[i].rigidbody == null || !conveyorObjects[i].rigidbody.gameObject.activeInHierarchy)
            {
                conveyorObjects.RemoveAt(i);
                continue;
            }
            if (conveyorObjects[i].controller == this)
            {
                conveyorObjects[i].Move(speed);
            }
            else if (conveyorObjects[i].controller == null)
            {
                // valid is set when the orphan's previous or next controller link passes through
                // this segment, and it is cleared whenever a checked neighbour does not also hold
                // the object. With no neighbours it stays false, so the orphan is adopted at once.
                bool valid = false;

                for (int j = 0; j < neighbours.Count; j++)
                {
                    // prevController and nextController are only read through when they are set,
                    // since an orphan from an end piece may have a null previous or next segment.
                    if (this == conveyorObjects[i].prevController || (conveyorObjects[i].prevController != null && this == conveyorObjects[i].prevController.prevSegment))
                    {
                        if (conveyorObjects[i].prevController != this &&
                            conveyorObjects[i].prevController != prevSegment &&
                            this != conveyorObjects[i].prevController.prevSegment)
                        {
                            valid = true;
                        }
                    }
                    else if (this == conveyorObjects[i].nextController || (conveyorObjects[i].nextController != null && this == conveyorObjects[i].nextController.nextSegment))
                    {
                        if (conveyorObjects[i].nextController != this &&
                            conveyorObjects[i].nextController != nextSegment)
                        {
                            valid = true;
                        }
                    }

                    if (!neighbours[j].ConveyorObjects.Contains(conveyorObjects[i]))
                        valid = false;
                }

                // Adoption re-expresses the sideways offset against the old target. It then makes
                // this segment the controller, with this segment's own next and previous links,
                // before moving the object.
                if (!valid)
                {
                    if (conveyorObjects[i].rigidbody != null)
                        conveyorObjects[i].offset = conveyorObjects[i].rigidbody.position - conveyorObjects[i].target.position;

                    // Offsets collapse only for axis-aligned targets. Facing +Z with a relative x
                    // of 0.3 gives offset (0,0,0.3) and singleOffset 0.3. Other headings keep the
                    // full relative vector and leave singleOffset unchanged.
                    if (conveyorObjects[i].target.forward == Vector3.forward || conveyorObjects[i].target.forward == -Vector3.forward)
                    {
                        conveyorObjects[i].offset = conveyorObjects[i].target.forward * conveyorObjects[i].offset.x;
                        conveyorObjects[i].singleOffset = conveyorObjects[i].offset.z;
                    }
                    else if (conveyorObjects[i].target.forward == Vector3.right || conveyorObjects[i].target.forward == -Vector3.right)
                    {
                        conveyorObjects[i].offset = conveyorObjects[i].target.forward * -conveyorObjects[i].offset.z;
                        conveyorObjects[i].singleOffset = conveyorObjects[i].offset.x;
                    }

                    conveyorObjects[i].target = transform;
                    conveyorObjects[i].controller = this;
                    conveyorObjects[i].nextController = nextSegment;
                    conveyorObjects[i].prevController = prevSegment;

                    conveyorObjects[i].Move(speed);
                }
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only tanks are turned away before InitConveyor; other rigidbodies are still accepted.
        if (!ready && other.GetComponent<TankBehaviour>() != null)
            return;

        Rigidbody rb = other.GetComponent<Rigidbody>();

        if (rb == null)
            return;

        // Matching is by Rigidbody reference, so a second collider on the same body adds no
        // duplicate. The layer test below passes when the layer's bit is already in the mask, for
        // example layer 8 against a mask of 256.
        bool valid = true;
        for (int i = 0; i < conveyorObjects.Count; i++)
        {
            if (conveyorObjects[i].rigidbody == rb)
            {
                valid = false;
                break;
            }
        }

        // Items must not be named as conveyors, must be on a layer in the mask and must not be tracked already
        if (other.name.Contains("conveyor") || !((int)layerMask.Variable == ((int)layerMask.Variable | (1 << other.gameObject.layer))) || !valid)
            return;

        // An object a neighbour already tracks is reused, so its controller, target and offsets
        // carry across the boundary. Setting i and j to their limits, then breaking, ends both
        // loops at the first match.
        ConveyorObject conveyorObject = null;
        bool alreadyExists = false;
        ConveyorObject newConveyorObject;

        // Search in the conveyor objects if there is any
        if (neighbours != null)
            for (int i = 0; i < neighbours.Count; i++)
            {
                for (int j = 0; j < neighbours[i].ConveyorObjects.Count; j++)
                {
                    if (neighbours[i].ConveyorObjects[j].rigidbody == rb)
                    {
                        conveyorObject = neighbours[i].ConveyorObjects[j];
                        j = neighbours[i].ConveyorObjects.Count;
                        i = neighbours.Count;
                        alreadyExists = true;
                        break;
                    }
                }
            }
        if (conveyorObject == null && !alreadyExists)
        {
            // A new entry is offset from this segment and controlled by it straight away.
            conveyorObject = new ConveyorObject(rb, transform);
            conveyorObject.offset = conveyorObject.rigidbody.position - transform.position;

            // Same collapse as in adoption: facing +X with a relative z of -0.3 gives offset
            // (0.3,0,0) and singleOffset 0.3.
            if (transform.forward == Vector3.forward || transform.forward == -Vector3.forward)
            {
                // FORWARD OFFSET
                conveyorObject.offset = transform.forward * conveyorObject.offset.x;
                conveyorObject.singleOffset = conveyorObject.offset.z;
            }
            else if (transform.forward == Vector3.right || transform.forward == -Vector3.right)
            {
                // RIGHT OFFSET
                conveyorObject.offset = transform.forward * -conveyorObject.offset.z;
                conveyorObject.singleOffset = conveyorObject.offset.x;
            }

            conveyorObject.controller = this;
            conveyorObject.nextController = nextSegment;
            conveyorObject.prevController = prevSegment;
        }
        // Corner handling applies when the current target faces another way and lies within 2.1
        // units (4.1 if this segment's name contains "wide"). This segment must also lie ahead of
        // that target along its forward. The object then gets a transition point and this segment
        // as its new target. Objects named with "Tank", and objects already in transition, are
        // skipped.
        if (conveyorObject.target.right != transform.right)
        {
            if (Vector3.Distance(conveyorObject.target.position, transform.position) <= 2.1f ||
                (gameObject.name.Contains("wide") && Vector3.Distance(conveyorObject.target.position, transform.position) <= 4.1f))
            {
                Vector3 vectorFromSegmentToObject = conveyorObject.target.position - transform.position;
                Vector3 forwardVectorOfSegment = conveyorObject.target.forward;
                if (Vector3.Dot(vectorFromSegmentToObject, forwardVectorOfSegment) < 0 && !other.name.Contains("Tank") && !conveyorObject.transition)
                {
                    // The point adds singleOffset along both the old and the new right vectors.
                    // For example, old right +X, new right -Z and singleOffset 0.3 give
                    // (0.3,0,-0.3).
                    conveyorObject.SetTransitionPoint(conveyorObject.target.right * conveyorObject.singleOffset + transform.right * conveyorObject.singleOffset);
                    conveyorObject.transition = true;
                    conveyorObject.SetNewTarget(transform);
                }
            }
        }

        // A body that carries a BoltEntity is recorded as the entry's tank.
        var boltEntity = conveyorObject.rigidbody.GetComponent<BoltEntity>();

        if (boltEntity != null)
        {
            conveyorObject.tank = boltEntity;
        }

        // Added even while a neighbour still lists the same entry. It leaves this list only
        // through OnTriggerExit or the inactive check in FixedConveyorUpdate.
        conveyorObjects.Add(conveyorObject);
    }

    /// <summary>
    /// Entries are matched by rigidbody position, not by reference. Reverse iteration keeps
    /// RemoveAt from shifting items not yet visited. Clearing controller makes the object an
    /// orphan, which another segment still listing it can adopt.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        // Ignore scenery items
        if (other.name.Contains("conveyor") || other.GetComponent<Rigidbody>() == null) return;

        // Remove from the list the conveyor objects
        for (int i = conveyorObjects.Count - 1; i >= 0; i--)
        {
            if (conveyorObjects[i].rigidbody != null)
            {
                if (conveyorObjects[i].rigidbody.position == other.GetComponent<Rigidbody>().position)
                {
                    conveyorObjects[i].controller = null;
                    conveyorObjects.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Each tracked object gets a small sphere, either at its transition point relative to its
    /// target or one unit ahead of its body along the target's forward.
    /// </summary>
    private void OnDrawGizmos()
    {
        for (int i = 0; i < conveyorObjects.Count; i++)
        {
            if (conveyorObjects[i].transition)
            {
                Gizmos.DrawWireSphere(conveyorObjects[i].target.position + conveyorObjects[i].transitionPoint, .2f);
            }
            else
                Gizmos.DrawWireSphere(conveyorObjects[i].rigidbody.position + conveyorObjects[i].target.forward, .2f);
        }

        // Display distance to check neighbours.
        // This define the distance to check for detecting new objects as well.
        if (debugHideGizmos)
            return;
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, checkRadius);
    }
}
