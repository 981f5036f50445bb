using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class PhysicsMirror
{
    private static Scene physicsMirror;
    private static GameObject dummyTankPrefab;
    private static List<GameObject> currentBlockers = new List<GameObject>();
    /// <summary>
    /// Holds one dummy rigidbody per player, and AddTank ignores a player already present.
    /// </summary>
    private static Dictionary<Players, Rigidbody> dummyTanks = new Dictionary<Players, Rigidbody>();
    private static TankPropertiesList tankList;

    public static void Initialize(GameObject tankPrefab, GameObject levelBounds, TankPropertiesList tankList)
    {
        // Physics3D gives the scene its own physics world. Unity does not auto-simulate it, so it
        // only advances through SimulatePhysics.
        CreateSceneParameters createSceneParameters = new CreateSceneParameters(LocalPhysicsMode.Physics3D);
        physicsMirror = SceneManager.CreateScene("PhysicsMirror", createSceneParameters);
        dummyTankPrefab = tankPrefab;
        LevelManager.OnInstantiateLevel += OnInstantiateLevel;
        PhysicsMirror.tankList = tankList;
        CreateLevelBounds(levelBounds);
    }

    public static void OnInstantiateLevel()
    {
        ClearBlockers();
    }

    public static void CreateLevelBounds(GameObject levelBoundsDummyPrefab)
    {
        MoveToPhysicsMirror(Object.Instantiate(levelBoundsDummyPrefab));
    }

    public static void AddTank(TankPropertiesContent tank)
    {
        if (dummyTanks.ContainsKey(tank.Player))
        {
            return;
        }

        Players player = tank.Player;
        // Instantiate places the dummy in the active scene, so it is moved into the mirror
        // straight after.
        var tankObject = Object.Instantiate(dummyTankPrefab);
        Rigidbody rigidbody = tankObject.GetComponent<Rigidbody>();
        MoveToPhysicsMirror(tankObject);
        dummyTanks.Add(player, rigidbody);
    }
    
    public static void RemoveTank(Players player)
    {
        if (dummyTanks.ContainsKey(player))
        {
            var dummyTank = dummyTanks[player];
            dummyTanks.Remove(player);
            Object.Destroy(dummyTank.gameObject);
        }
    }

    private void OnTankDestroyed()
    {
    }

    private void OnTankRespawned()
    {
    }

    public static void UpdateAllTanks()
    {
        foreach (var tank in tankList.Variable)
        {
            UpdateTank(tank.Player, tank.Tank.GetTankData());
        }
    }

    public static void UpdateTank(Players player, TankBehaviour.TankData tankData)
    {
        if (dummyTanks.TryGetValue(player, out Rigidbody dummyTankRigidbody))
        {
            // The active state is only toggled when it differs from the tank's alive state.
            if (dummyTankRigidbody.gameObject.activeSelf != tankData.alive)
            {
                dummyTankRigidbody.gameObject.SetActive(tankData.alive);
            }
            if (tankData.alive)
            {
                // Position and rotation are set directly, then MovePosition targets position plus
                // the raw velocity, not scaled by time. For example, from (0,0,0) with velocity
                // (2,0,0) the target is (2,0,0).
                dummyTankRigidbody.position = tankData.position;
                dummyTankRigidbody.rotation = tankData.rotation;
                dummyTankRigidbody.MovePosition(tankData.position + tankData.velocity);
            }
        }
    }
    
    public static void SimulatePhysics()
    {
        // Steps the mirror by one fixed timestep, which is 0.02 s at Unity's default.
        physicsMirror.GetPhysicsScene().Simulate(Time.fixedDeltaTime);
        // After each step, velocities are zeroed so the next step's motion comes only from what
        // UpdateTank sets.
        ResetAllVelocity();
    }

    private static void ResetAllVelocity() //Internal physics system cannot handle sudden change of velocity very well, causes jitters.
    {
        foreach (var tank in dummyTanks.Values)
        {
            tank.velocity = Vector3.zero;
        }
    }

    public static TankBehaviour.TankData GetTankData(Players player)
    {
        if (dummyTanks.TryGetValue(player, out Rigidbody dummyTankRigidbody))
        {
            return new TankBehaviour.TankData(
                dummyTankRigidbody.position,
                dummyTankRigidbody.rotation,
                dummyTankRigidbody.velocity,
                dummyTankRigidbody.gameObject.activeSelf);
        }
        // Returns null for players without a dummy, so callers must check.
        return null;
    }

    public static void AddBlocker(GameObject physicsObject)
    {
        MoveToPhysicsMirror(physicsObject);
        // Tracked so ClearBlockers can destroy the blocker when a new level is instantiated.
        currentBlockers.Add(physicsObject);
        ChangeLayer(physicsObject);
    }

    private static void ChangeLayer(GameObject go)
    {
        // Applied recursively to every descendant, and the renderer is disabled as well, so the
        // blocker stays unseen.
        go.layer = TagsAndLayersUtil.invisibleForCameraLayer;
        try //It does not matter if it lacks mesh renderer
        {
            go.GetComponent<MeshRenderer>().enabled = false;
        }
        catch { }

        foreach (Transform child in go.transform)
        {
            ChangeLayer(child.gameObject);
        }
    }

    public static void ClearBlockers()
    {
        for (int i = currentBlockers.Count - 1; i >= 0; i--)
        {
            // Object.Destroy is deferred to the end of the frame. The list is cleared at once
            // while the objects still exist until then.
            Object.Destroy(currentBlockers[i]);
        }
        currentBlockers.Clear();
    }

    public static void MoveToPhysicsMirror(GameObject physicsObject)
    {
        // Unity only moves root GameObjects between scenes this way.
        SceneManager.MoveGameObjectToScene(physicsObject, physicsMirror);
    }
}
