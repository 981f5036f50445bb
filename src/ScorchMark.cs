using UnityEngine;

public class ScorchMark : MonoBehaviour
{
    private enum ScorchMarkType { PROJECTOR, PARTICLE }

    [Header("Type of Scorchmark")]
    [SerializeField] private ScorchMarkType scorchMarkType;

    [Header("Method: Particle")]
    [SerializeField] private LayermaskVariable searchMask;
    private ParticleSystem scorchParticle;

    [Header("Method: Projector")]
    [SerializeField] private float targetStrength = 0.4f;
    [SerializeField] private float fadeSpeed = 0.1f;
    private float currentStrength;
    private Projector projector;
    private Material material;

    private void OnEnable()
    {
        switch( scorchMarkType )
        {
            case ScorchMarkType.PROJECTOR:
                OnEnableProjector();
                break;
            default:
                OnEnableParticle();
                break;
        }
    }

    /// <summary>
    /// Things the scorch mark needs to do to get ready to be shown
    /// </summary>
    private void OnEnableProjector()
    {
        if( projector == null )
        {
            projector = GetComponent<Projector>();
            // Projectors cant share materials, so instantiate new material based on instantiated material
            material = new Material( projector.material );
            projector.material = material;
        }

        transform.rotation = transform.rotation * Quaternion.Euler( 0, 0, Random.Range( -360f, 360f ) );
        currentStrength = 0;
    }

    private void OnEnableParticle()
    {
        if( scorchParticle == null )
        {
            scorchParticle = GetComponent<ParticleSystem>();
        }

        // The mark first moves to just above its parent, then casts 1.5 units down. With no hit
        // the particles stop, so nothing floats in the air.
        transform.localPosition = new Vector3( 0, 0.15f, 0 );

        RaycastHit hit;
        if( Physics.Raycast( new Ray( transform.position, Vector3.down ), out hit, 1.5f, (int)searchMask.Variable ) )
        {
            scorchParticle.Play();
            transform.position = hit.point + new Vector3( 0, 0.15f, 0 );
        }
        else
        {
            scorchParticle.Stop();
        }
    }

    /// <summary>
    /// Updates are only needed when the Projector Scorchmark is used
    /// </summary>
    private void Update()
    {
        switch( scorchMarkType )
        {
            case ScorchMarkType.PROJECTOR:
                UpdateProjector();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Recalculates strength of scorchmark if currently not ready
    /// and updates the shader material parameter with that strength
    /// </summary>
    private void UpdateProjector()
    {
        // Lerping only approaches the target, so the fade stops once it is within 0.05 of
        // targetStrength.
        if( currentStrength <= targetStrength - 0.05f )
        {
            currentStrength = Mathf.Lerp( currentStrength, targetStrength, Time.deltaTime * fadeSpeed );
        }
        material.SetFloat( "_Strength", currentStrength );
    }
}
