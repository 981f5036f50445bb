/*
 * Stores a list of segment placements and turns them into a moving conveyor. In edit mode Update
 * redraws a preview mesh at each placement. In play mode Start instantiates one segment prefab per
 * placement under this transform. Delay then waits about two seconds, initializes every segment
 * and sets ready. Only after that does FixedUpdate step each segment and start or stop the audio
 * to match the first segment's Ready state. The one size setting picks both the preview mesh and
 * the spawned prefab.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class ConveyorManager : Saveable_Entity
{
    public enum ConveyorSize
    {
        Small,
        Large,
    }
    [HideInInspector]
    public ConveyorSize conveyorSize = ConveyorSize.Small;

    [SerializeField] Mesh smallMesh = null;
    [SerializeField] Mesh largeMesh = null;
    [SerializeField] Material material = null;

    [SerializeField] ConveyorSegment smallObjectPrefab = null;
    [SerializeField] ConveyorSegment largeObjectPrefab = null;

    [HideInInspector] public ConveyorSize[] sizeOptions = new ConveyorSize[] { ConveyorSize.Small, ConveyorSize.Large };
    [HideInInspector] public float conveyorSpeed = 4.0f;

    /// <summary>
    /// Placements edited in the scene; their order is the order segments are spawned and later
    /// updated.
    /// </summary>
    public List<ConveyorEditorObject> segments = new List<ConveyorEditorObject>();

    private List<ConveyorSegment> spawnedSegments = new List<ConveyorSegment>();

    [Header("Audio")]
    private FMODUnity.StudioEventEmitter conveyorAudioSource;
    /// <summary>
    /// Set only at the end of Delay, so FixedUpdate never steps a segment before its InitConveyor
    /// has run.
    /// </summary>
    private bool ready = false;

    /**

    Runs in the game, initializes the variables and spawns all the children segments. 
    */
    void Start()
    {
        // Guard for when we are in editor mode.
        if (!Application.isPlaying) return;

        conveyorAudioSource = GetComponent<FMODUnity.StudioEventEmitter>();

        for (int i = 0; i < segments.Count; i++)
        {
            ConveyorSegment segment = null;
            if (conveyorSize == ConveyorSize.Small)
            {
                segment = Instantiate(smallObjectPrefab, segments[i].position, segments[i].rotation, transform);
            }
            else
            {
                segment = Instantiate(largeObjectPrefab, segments[i].position, segments[i].rotation, transform);
            }

            // Every segment gets the same speed at spawn; later changes to conveyorSpeed are not
            // pushed to spawned segments by this class.
            segment.speed = conveyorSpeed;

            spawnedSegments.Add(segment);
        }
        StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        float delay = 0f;
        // On a client the wait is shortened by half the server ping, e.g. PingNetwork 0.1 gives
        // WaitForSeconds(1.95); Mathf.Abs keeps the wait non-negative when half the ping exceeds
        // two.
        if (BoltNetwork.IsClient)
        {
            delay = BoltNetwork.Server.PingNetwork / 2.0f;
        }

        if (BoltNetwork.IsClient)
        {
            yield return new WaitForSeconds(Mathf.Abs(2.0f - delay));
        }
        else
        {
            yield return new WaitForSeconds(2.0f);
        }

        foreach (var i in spawnedSegments)
        {
            i.InitConveyor();
        }

        ready = true;
    }

    /**
    
    Draws the editor mode of the conveyor
    */
    void Update()
    {
        // Only draw in editor mode
        if (Application.isPlaying) return;

        for (int i = 0; i < segments.Count; i++)
        {
            if (conveyorSize == ConveyorSize.Small)
            {
                // Graphics.DrawMesh submits for a single frame only, so every placement must be
                // redrawn each Update; the preview goes on the InvisibleForCamera layer.
                Graphics.DrawMesh(smallMesh, segments[i].position, segments[i].rotation, material, LayerMask.NameToLayer("InvisibleForCamera"));
            }
            else
            {
                Graphics.DrawMesh(largeMesh, segments[i].position, segments[i].rotation, material, LayerMask.NameToLayer("InvisibleForCamera"));
            }
        }
    }

    /**
    Updates all the segments. 
    */
    void FixedUpdate()
    {
        // Don't move in editor mode.
        if (!(Application.isPlaying && ready)) return;

        // The first spawned segment's Ready flag alone decides the audio, so the conveyor needs at
        // least one segment once ready is set.
        if (spawnedSegments[0].Ready)
        {
            if (!conveyorAudioSource.IsPlaying())
            {
                conveyorAudioSource.Play();
            }
        }
        else
        {
            if (conveyorAudioSource.IsPlaying())
            {
                conveyorAudioSource.Stop();
            }
        }

        for (int i = 0; i < spawnedSegments.Count; i++)
        {
            spawnedSegments[i].FixedConveyorUpdate();
        }
    }
}
