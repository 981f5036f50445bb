using UnityEngine;

/// <summary>
/// The four tank spawn points of a level, one child transform each. A level file stores their
/// positions and rotations; Init puts them back on the children.
/// </summary>
public class SpawnLocations : Saveable_Entity
{
    public class SpawnInformation
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    public Vector3[] tankPositions;
    public Vector3[] tankRotations;

    [SerializeField] private int priority;

    public int Priority
    {
        get { return priority; }
    }

    public override void Init()
    {
        base.Init();

        if (tankPositions == null || tankRotations == null)
        {
            return;
        }

        for (int i = 0; i < tankPositions.Length; i++)
        {
            Transform spawnPoint = transform.GetChild(i);
            spawnPoint.position = tankPositions[i];
            spawnPoint.eulerAngles = tankRotations[i];
        }
    }

    public SpawnInformation GetSpawnPoint(int index)
    {
        Transform spawnPoint = transform.GetChild(index);

        SpawnInformation spawnInformation = new SpawnInformation();
        spawnInformation.position = spawnPoint.position;
        spawnInformation.rotation = spawnPoint.rotation;
        return spawnInformation;
    }
}
