/*
 * Draws a hitbox body's rewound history with Bolt. Start creates one visualizer per frame in
 * framesToRewind, and each Update places visualizer i at the body's position i frames before the
 * current server frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class HitBoxRecord : MonoBehaviour
{
    private BoltHitboxBody hitBoxBody;

    [Range(0, 40)]
    public int framesToRewind = 20;

    [SerializeField]
    private List<GameObject> visualizers = new List<GameObject>();

    [SerializeField]
    private GameObject visualizer;

    private void Start()
    {
        GameObject recordParent = Instantiate(new GameObject());
        recordParent.transform.name = "RecordParent";
        hitBoxBody = GetComponent<BoltHitboxBody>();

		for (int i = 0; i < framesToRewind; i++)
        {
            GameObject visual = Instantiate(visualizer);
            visual.name = $"Visualizer_{i}";
            visualizers.Add(visual);
        }
    }

    void Update()
    {
        for (int i = 0; i < framesToRewind; i++)
        {
            Vector3 position = 
                BoltNetwork.PositionAtFrame(hitBoxBody, BoltNetwork.ServerFrame - i);

            visualizers[i].transform.position = position;
            // Size falls with age: i = 0 is full size, and i = 3 gives 1/(3+1), a quarter.
            visualizers[i].transform.localScale = Vector3.one * (1f / (i + 1));
        }
    }
}
