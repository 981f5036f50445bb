using UnityEngine;

public class BounceWalk : MonoBehaviour
{
    private float bounceOffset;

    // Start is called before the first frame update
    void Start()
    {
        // Random phase so many bouncing objects do not move in step.
        bounceOffset = Random.Range(0f, 1f);
    }

    // Update is called once per frame
    void Update()
    {
        // Y scale swings between 0.75 and 1.25; PingPong runs 0 to 0.5 and back, covering one full
        // cycle every 0.2 s.
        transform.localScale = new Vector3(1, Mathf.PingPong((Time.time + bounceOffset) * 5, .5f) + .75f, 1);
    }
}
