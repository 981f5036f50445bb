/*
 * Copies a target's world position onto this object every frame after Initialize supplies the
 * target, and stops following once that target is destroyed or null.
 */
using System;

using UnityEngine;

public class FollowTransform3D : MonoBehaviour
{
    private bool hasTransformToFollow = false;
    private Transform followTransform = null;

    public void Initialize(Transform followTransform)
    {
        this.followTransform = followTransform;
        // Positioning happens before the flag is set, so a null target throws here and following
        // never begins.
        SetPosition();
        hasTransformToFollow = true;
    }

    private void SetPosition()
    {
        transform.position = followTransform.position;
    }

    private void Update()
    {
        if (hasTransformToFollow)
        {
            try
            {
                SetPosition();
            }
            catch (Exception e) when (e is NullReferenceException || e is MissingReferenceException)
            {
                hasTransformToFollow = false;
                followTransform = null;
            }
        }
    }
}
