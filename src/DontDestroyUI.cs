/*
 * Keeps one instance: the first to Start claims the static flag, any later one destroys its own
 * GameObject, and only the first clears the flag when it is destroyed.
 */
using UnityEngine;

public class DontDestroyUI : MonoBehaviour
{
    static bool hasBeenCreated;
    bool isOriginal;

    void Start()
    {
        if (!hasBeenCreated)
        {
            hasBeenCreated = true;
            isOriginal = true;
        }
        else
        {
            Destroy(gameObject);    
        }
        
    }

    private void OnDestroy()
    {
        if (isOriginal)
            hasBeenCreated = false;
    }
}
