/*
 * Gives a transform a random size and turn about Y, on Start when randomization is enabled, in
 * edit mode too, or whenever Randomize is called. The target is editTransform, or this object's
 * own transform when none is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TransformRandomizer : MonoBehaviour
{
    public Transform editTransform;

    public float minMultiplier = 1f;
    public float maxMultiplier = 1f;

    public float minWidth = 0.8f;
    public float maxWidth = 1.2f;
    public float minHeight = 0.8f;
    public float maxHeight = 1.5f;

    public bool enableRandomization;
    public Transform TransformToEdit
    {
        get
        {
            return editTransform;
        }
    }

    void Start()
    {
        if (enableRandomization)
        {
            Randomize();
        }
    }

    public void Randomize()
    {
        // One multiplier scales both size ranges; a multiplier of 2 gives a width of 1.6 to 2.4
        // and a height of 1.6 to 3.0.
        float multiplier = Random.Range(minMultiplier, maxMultiplier);
        float width = Random.Range(minWidth * multiplier, maxWidth * multiplier);
        float height = Random.Range(minHeight * multiplier, maxHeight * multiplier);

        if (editTransform == null)
        {
            EditTransform(transform, width, height);
        }
        else
        {
            EditTransform(editTransform, width, height);
        }
    }

    private void EditTransform(Transform transformToEdit, float width, float height)
    {
        // Width goes to both X and Z, so the footprint stays square.
        transformToEdit.localScale = new Vector3(width, height, width);
        // Rotate adds to the current rotation, and the integer range yields whole degrees from 0
        // to 359.
        transformToEdit.Rotate(new Vector3(0, Random.Range(0, 360), 0f));
    }
}
