/*
 * Topples a tree when an object on a layer in the mask enters its trigger, then hides the top once
 * it lands. The state runs one way, STANDING to FALLING to ONGROUND, and no code sets it back to
 * STANDING. OnTriggerEnter handles both the break, which swaps colliders and derives a rotation
 * axis from where the other object stands, and the landing on ground or blocker layers. In
 * between, FixedUpdate turns the top about the pivot with growing speed. Particles are spawned
 * once in Start as children and replayed, with a log message when one is absent.
 */
using UnityEngine;

public class FallingTree : MonoBehaviour
{
    private Vector3 rotAxis;

    [Header("Visuals")]
    [SerializeField] private Transform visualTop;
    [SerializeField] private Transform visualBottom;

    [Header("Pivot Point")]
    [SerializeField] private Transform pivotPoint;

    [Header("Rigidbody")]
    [SerializeField] private Rigidbody rbody;

    [Header("Stun")]
    [SerializeField] private bool stun;
    [SerializeField][Range(0, 100)][Tooltip("Stun power is the amount of speed reduction in percent")] private int stunPower = 40;

    [Header("Layers that cannot break tree")]
    [SerializeField] private LayermaskVariable layers;

    [Header("Colliders")]
    [SerializeField] private Collider startCollider;
    [SerializeField] private Collider fallingCollider;

    [Header("Particles")]
    [SerializeField] private GameObject breakParticle;
    private GameObject spawnedBreakParticle;
    [SerializeField] private GameObject landingParticle;
    private GameObject spawnedLandingParticle;

    [Header("Audio")]
    [SerializeField] [FMODUnity.EventRef] private string crackSnd;
    [SerializeField] [FMODUnity.EventRef] private string landingSnd;

    private float rotIncrease = 1;

    private TreeState treeState = TreeState.STANDING;
    private enum TreeState
    {
        STANDING,
        FALLING,
        ONGROUND
    }

    [Header("Camera Shake")]
    [SerializeField] private bool triggerCameraShake = true;
    [SerializeField] private float shakeImpact = 0.2f;

    private void Start()
    {
        treeState = TreeState.STANDING;

        startCollider.enabled = true;
        fallingCollider.enabled = false;

        if (breakParticle != null)
        {
            // break particle in child
            spawnedBreakParticle = Instantiate(breakParticle, transform);
            spawnedBreakParticle.transform.localPosition = Vector3.zero;
        }

        if (landingParticle != null)
        {
            // landing particle in child
            spawnedLandingParticle = Instantiate(landingParticle, transform);
            spawnedLandingParticle.transform.localPosition = new Vector3(0, 3f, 0);
        }
    }

    private void FixedUpdate()
    {
        if (treeState == TreeState.FALLING)
        {
            // The angle per step is fixedDeltaTime times rotIncrease, and rotIncrease grows by 2
            // each step, so the fall accelerates. At timeScale 1 and a 0.02 s step, step n turns
            // 0.02 × (2n − 1) degrees and the total after n steps is 0.02 × n², about 90 degrees
            // after 67 steps (1.34 s).
            visualTop.RotateAround(pivotPoint.position, rotAxis, Time.fixedDeltaTime * (rotIncrease * Time.timeScale));

            rotIncrease += 2 * Time.timeScale;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The mask test passes when the other object's layer bit is set; layer 8, for example, is
        // bit 256. Only a standing tree breaks, and once it falls every trigger goes to the
        // landing branch below.
        if (treeState == TreeState.STANDING && (layers.Variable & 1 << other.gameObject.layer) == 1 << other.gameObject.layer)
        {
            if (stun && other.gameObject.layer == TagsAndLayersUtil.playerLayer)
            {
                other.GetComponent<TankBehaviour>().Stun(stunPower);
            }

            if (spawnedBreakParticle != null)
            {
                spawnedBreakParticle.GetComponent<ParticleSystem>().Play();
            }
            else
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INTERACTABLE_COLLIDER))
                {
                    Debug.Log("<color=red>FALLING TREE ERROR, NO REFFERENCE TO BREAK PARTICLE!</color>");
                }
            }

            FMODUnity.RuntimeManager.PlayOneShot(crackSnd, transform.position); // SFX

            // This is the direction from the tree to the other object, flattened onto the ground
            // plane. Crossing it with up gives a horizontal axis at right angles to it, so the top
            // swings in the vertical plane through both objects.
            Vector3 fallDirection = other.transform.position - transform.position;
            fallDirection.y = 0;
            fallDirection.Normalize();

            // change colliders
            startCollider.enabled = false;
            fallingCollider.enabled = true;
            rotIncrease = 1;
            rotAxis = Vector3.Cross(fallDirection, Vector3.up);
            treeState = TreeState.FALLING;

        }
        else if (other.gameObject.layer == TagsAndLayersUtil.groundLayer || other.gameObject.layer == TagsAndLayersUtil.blockerLayer)
        {
            // Only a falling tree lands, so ground contact while standing does nothing, and
            // switching to ONGROUND makes this block run once.
            if (treeState == TreeState.FALLING)
            {
                treeState = TreeState.ONGROUND;

                if (spawnedLandingParticle != null)
                {
                    spawnedLandingParticle.GetComponent<ParticleSystem>().Play();
                }
                else
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INTERACTABLE_COLLIDER))
                    {
                        Debug.Log("FALLING TREE ERROR, NO REFFERENCE TO LANDING PARTICLE!");
                    }
                }

                FMODUnity.RuntimeManager.PlayOneShot(landingSnd, transform.position); // SFX

                // Shake camera
                if (triggerCameraShake)
                {
                    // Requires the main camera to have a parent that carries
                    // CameraStrategy_MultipleTargets.
                    Camera.main.transform.parent.GetComponent<CameraStrategy_MultipleTargets>().CameraShake(shakeImpact);
                }

				ResetTree();

            }
        }
    }

    /// <summary>
    /// Leaves the tree in ONGROUND with the top mesh hidden and both colliders off, while
    /// visualBottom keeps rendering.
    /// </summary>
    private void ResetTree()
    {
        treeState = TreeState.ONGROUND;

        visualTop.GetComponent<MeshRenderer>().enabled = false;
        fallingCollider.enabled = false;
    }


}
