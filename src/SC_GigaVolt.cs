/*
 * Fires an instant beam. On each enable, three parallel rays (one central, two offset sideways by
 * beamWidth) test the collision mask up to maxDistance. The central hit sets the beam end and
 * spawns a spark, and any ray whose hit lies no farther than that end on a damageMask layer deals
 * damage. The line renderers are then drawn to the end, straight for the first and jittered for
 * the rest. Each fades over fadeDuration before the shot disables itself and raises
 * OnShotDestroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SC_GigaVolt : BaseShot{

    private LineRenderer[] lines;

    [SerializeField]
    private AnimationCurveVariable squiggleIntensityCurve;
    [SerializeField]
    private AnimationCurveVariable fadeCurve;

    private float maxDistance = 60f;

    private float squiggleSpacing = 0.75f;
    [SerializeField]
    private float beamWidth = 0.2f;
    [SerializeField]
    private float fadeDuration = 1f;

    [SerializeField]
    private ObjectPool sparkExplosionPool;

    [SerializeField]
    private LayermaskVariable damageMask;

    public override void Initialize(){

        // The pool initializes its shots after deactivating them, so inactive lines count too.
        lines = GetComponentsInChildren<LineRenderer>(true);
        networkProjectileDamageStyle = NetworkProjectileDamage.FAVOUR_THE_SHOOTER;

        initialized = true;
    }

    protected override void OnEnable(){
    
        if (!initialized){
            Initialize();
        }  

        originPosition = transform.position;

        float distOfFarthestRaycast = maxDistance;
        Vector3 pointOfFarthestRaycast = transform.position + transform.forward * maxDistance;
        RaycastHit hit;

        float offset = 0f;

        //perpendicular to origin's forward, ignoring the y-plane
        Vector3 beamWidthAlteration = Vector3.Cross(transform.forward, Vector3.up);
        // If forward points straight up or down, the cross product is zero and all three rays
        // share one path.
        beamWidthAlteration.Normalize();

        bool foundHits = false;

        for (int i = 0; i < 3; i++){//2 extra beams

            // Each ray starts one unit behind the muzzle, so hit.distance is measured from there.
            if (Physics.Raycast(transform.forward*-1f + transform.position
                + beamWidthAlteration * beamWidth * offset,
                transform.forward, out hit, maxDistance, collisionMask.Variable)
            ){//for loop makes this kind of unreadeable - sorry
                foundHits = true;

                if(i == 0){
                    
                    pointOfFarthestRaycast = hit.point;
                    distOfFarthestRaycast = hit.distance;

                    GameObject spark = sparkExplosionPool.GetAvailable();
                    spark.transform.position = hit.point;
                    spark.transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
                    spark.SetActive(true);
                }

                //only deal damage to specific objects
                if(hit.distance <= distOfFarthestRaycast && 
                    damageMask.Variable == (damageMask.Variable | (1 << hit.collider.gameObject.layer))
                ){
                    // Reached only when the hit is within the central ray's end (maxDistance if
                    // that ray missed) and OR-ing the layer's bit into the mask leaves it
                    // unchanged, meaning the bit is already set; layer 8 is bit 256.
                    DealDamage(hit.point);
                }
            }

            // Offsets run 0, then -1, then +1 across the three passes.
            if(i==0){
                offset = -1f;
            }
            else if (i==1){
                offset = 1f;
            }
        }
        if(!foundHits){
                pointOfFarthestRaycast = transform.position + transform.forward * maxDistance;
                distOfFarthestRaycast = maxDistance;
        }

        DrawAllBeams(pointOfFarthestRaycast, distOfFarthestRaycast);
    }


    void DrawAllBeams(Vector3 target, float distance){

            for(int i=0; i<lines.Length; i++){

                LineRenderer line = lines[i];
                line.enabled = true;
                // Only the first renderer found by GetComponentsInChildren is drawn straight.
                if(i==0){
                    DrawBeam(line, transform.position, target, distance, false);
                }
                else{
                    DrawBeam(line, transform.position, target, distance, true);
                }
                // Every renderer starts its own fade, and each fade ends by calling DestroyShot.
                StartCoroutine(FadeBeam(line, distance));
            }
    }

    void DrawBeam(LineRenderer lr, Vector3 fromPosition, Vector3 toPosition, float distance, bool squiggled){

        List<Vector3> points = new List<Vector3>();

        points.Add(fromPosition);

        if (squiggled){

            // Points are placed every 0.75 units, stopping short of distance: at distance 3 they
            // sit at 0.75, 1.5 and 2.25, giving five positions with both ends.
            for(float current = squiggleSpacing; current < distance; current += squiggleSpacing){

                Vector3 inBetweenPoint = Vector3.MoveTowards(fromPosition, toPosition, current);
                // The jitter size follows the curve at the fraction of the way along the beam.
                float squiggleIntensity = squiggleIntensityCurve.Variable.Evaluate(current/distance);
                Vector3 randomizedPoint = RandomizePoint(inBetweenPoint, squiggleIntensity);
                points.Add(randomizedPoint);
            }
        }

        points.Add(toPosition);

        lr.positionCount = points.Count;
        lr.SetPositions(points.ToArray());
    }

    Vector3 RandomizePoint(Vector3 point, float intensity){

        float newX = point.x + Random.Range(intensity * -1f, intensity);
        float newY = point.y + Random.Range(intensity * -1f, intensity);
        float newZ = point.z + Random.Range(intensity * -1f, intensity);

        return new Vector3(newX, newY, newZ);
    }

    protected override void OnDisable(){

        foreach(LineRenderer lr in lines){
            lr.positionCount = 0;
        }
        
        TerminateShotInfo();
    }

    IEnumerator FadeBeam(LineRenderer lr, float distance){

        float timer = 0f;
        float duration = fadeDuration;

        while(timer < duration){

            float progress = timer / duration;
            // Reading lr.material gives the renderer its own material instance, so each line keeps
            // its own fade value.
            lr.material.SetFloat("_BeamFade", fadeCurve.Variable.Evaluate(progress));
            timer += Time.deltaTime;
            yield return null;
        }

        // Sets the final value explicitly, since the loop exits with progress still below 1.
        lr.material.SetFloat("_BeamFade", 1.0f);
        DestroyShot(transform.position);
    }

    public override void DestroyShot(Vector3 pointOfDestruction){
        this.gameObject.SetActive(false);
        OnShotDestroyed?.Invoke(this);
    }
    
}
