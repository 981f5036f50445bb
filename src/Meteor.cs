/*
 * Moves a pooled meteor shot toward its end point at a speed that grows every physics tick, then
 * deals damage there, reports the crash position through OnCrash and deactivates itself. SetEndPos
 * must be called before the meteor is enabled.
 */
using UnityEngine;
using System;

public class Meteor : BaseShot
{
    Vector3 startPos;

    [HeaderAttribute("Fall Settings")]
    [SerializeField]
    private float fallingForce = 1f;
    private float currentFallingForce = 1f;
    [SerializeField]
    private float forceIncrease = 1f;

    Vector3 endPos;

    public Action<Vector3> OnCrash;

    protected override void OnEnable()
    {
        // Speed is reset on each enable, so a reused pooled meteor starts slow again.
        currentFallingForce = fallingForce;
        base.OnEnable();
    }

    private void FixedUpdate()
    {
        // Within 0.1 units of the end point counts as arrival.
        if((endPos-transform.position).magnitude > 0.1f)
        {
            transform.position = Vector3.MoveTowards(transform.position, endPos, Time.fixedDeltaTime * currentFallingForce * 2f * Time.timeScale);
            // Speed grows by forceIncrease each tick, scaled by timeScale.
            currentFallingForce += forceIncrease * Time.timeScale;

        }
        else
        {
            Crash();
        }
    }

    private void Crash()
    {
        DealDamage(transform.position);
        OnCrash.Invoke(transform.position);
        // Deactivating is what marks this meteor as free for the controller's pool.
        this.gameObject.SetActive(false);
    }

    public void SetStartPos(Vector3 startPos)
    {
        this.startPos = startPos;
    }

    public void SetEndPos(Vector3 endPos)
    {
        this.endPos = endPos;
    }

}
