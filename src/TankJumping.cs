/*
 * Plays a short vertical bounce on this object's local position by sampling an animation curve
 * over a set duration. Honk, Damage and Emote each set their state and restart the timer with
 * their own curve and duration. Update advances the timer, and the state returns to NONE once the
 * curve finishes.
 */
using UnityEngine;

public class TankJumping : MonoBehaviour
{
    public enum BehaviourState { HONK, DAMAGE, EMOTE, NONE }
    public BehaviourState behaviourState = BehaviourState.NONE;

    [SerializeField] private AnimationCurveVariable honkCurve;
    [SerializeField] private AnimationCurveVariable damagedCurve;
    private AnimationCurveVariable emoteCurve;
    
    private AnimationCurveVariable activeCurve;

    private float timer;
    private float activeCurveDuration;

    //Decided against saving the values in the curves itself cause this would open up the possibility to
    //Easier adjust the curve, for example to play it faster or slower and equally spread it over its duration
    private float honkDuration = 0.1f;
    [SerializeField] private float honkVisualDuration = 0.2f;
    [SerializeField] private float damageDuration = 1f;
    [SerializeField] private float emoteDuration = 1f;

    /// <summary>
    /// Reports the fixed 0.1 honk duration. This is not the length used to play the honk curve,
    /// which is honkVisualDuration.
    /// </summary>
    public float HonkDuration { get { return honkDuration; } }
    public BehaviourState CurrentBehaviour { get { return behaviourState; } }

    Vector3 jumpVector = Vector3.zero;

    public void Emote(AnimationCurveVariable emoteCurve)
    {
        behaviourState = BehaviourState.EMOTE;
        ActivateCurve(emoteCurve, emoteDuration);
    }

    public void Honk()
    {
        behaviourState = BehaviourState.HONK;
        ActivateCurve(honkCurve, honkVisualDuration);
    }

    public void Damage()
    {
        behaviourState = BehaviourState.DAMAGE;
        ActivateCurve(damagedCurve, damageDuration);
    }

    private void ActivateCurve(AnimationCurveVariable curve,float duration)
    {
        activeCurve = curve;
        activeCurveDuration = duration;
        timer = 0;
    }

    private void Update()
    {
        // After the curve ends, the timer stays clamped at the duration, so this block keeps
        // writing the curve's final value every frame. The x and z of the local position stay
        // zero.
        if (timer <= activeCurveDuration && activeCurve != null)
        {
            timer = Mathf.Min(timer + Time.deltaTime, activeCurveDuration);
            // With damageDuration 1 and 0.25-second frames, the timer goes 0.25, 0.5, 0.75, 1 and
            // the curve is sampled at those points.
            float timeNormalized = timer / activeCurveDuration;

            float yDirection = activeCurve.Variable.Evaluate(timeNormalized);           

            jumpVector.y = yDirection;
            transform.localPosition = jumpVector;

            if(timer == activeCurveDuration)
            {
                behaviourState = BehaviourState.NONE;
            }
        }
    }
}
