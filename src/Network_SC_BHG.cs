/*
 * Replicates the SC_BHG explosion over Bolt. On the server, the shot's OnBHGCollision handler
 * attaches the entity if needed and sets state.Bool to true. On every peer, the Bool callback then
 * runs ForceDestroyShot, which plays the explosion. The server also despawns the shot when
 * LevelManager raises OnSceneLoaded, and unsubscribes in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(SC_BHG))]
public class Network_SC_BHG : Bolt.EntityEventListener<ISyncronizeRigidbodyState>
{
    SC_BHG bhg;

    LevelManager levelManager;

    Bolt.PropertyCallback OnExplodeTrigger;

    bool registeredHit;

    public override void Attached()
    {
        state.SetTransforms(state.Transform, transform);
        OnExplodeTrigger = ExplodeBHG;
        state.AddCallback("Bool", OnExplodeTrigger);

        if (registeredHit)
        {
            bhg.ForceDestroyShot(transform.position);
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
            Debug.Log("Attached - BHG State: " + state.Bool);
    }

    void ExplodeBHG(Bolt.IState state, string path, Bolt.ArrayIndices arrayIndices)
    {
        // Removing the callback first makes the explosion trigger at most once per entity. This
        // uses the IState parameter, which shadows the state field.
        state.RemoveCallback("Bool", OnExplodeTrigger);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
            Debug.Log("Trigger BHG Explosion");

        if (bhg == null)
        {
            GetBHG();
        }

        bhg.ForceDestroyShot(transform.position);
    }

    bool firstFrame = true;

    void Awake()
    {
        GetBHG();
        if (BoltNetwork.IsServer)
        {
            levelManager = FindObjectOfType<LevelManager>();
            levelManager.OnSceneLoaded += DespawnBHG;
        }
    }

    private void Start()
    {
        firstFrame = false;
    }

    void OnDestroy()
    {
        if (BoltNetwork.IsServer)
        {
            levelManager.OnSceneLoaded -= DespawnBHG;
        }
    }

    SC_BHG GetBHG()
    {
        if (bhg == null)
        {
            bhg = GetComponent<SC_BHG>();
            bhg.OnBHGCollision += TriggerDestroyShotEvent;
        }

        return bhg;
    }

    void DespawnBHG(Theme theme)
    {
        // An attached entity is destroyed through Bolt, and an unattached one, or any object in
        // single player, is destroyed locally. Other peers do nothing here.
        if (BoltNetwork.IsServer && GetComponent<BoltEntity>().IsAttached)
        {
            BoltNetwork.Destroy(gameObject);
        }
        else if (BoltNetwork.IsSinglePlayer || BoltNetwork.IsServer)
        {
            Destroy(gameObject);
        }
    }

    void TriggerDestroyShotEvent(BaseShot shot)
    {
        if (!BoltNetwork.IsServer)
            return;

        // After unsubscribing, later collisions of the same shot raise nothing. Attaching before
        // writing Bool gives the entity a state to replicate.
        bhg.OnBHGCollision -= TriggerDestroyShotEvent;

        if (!GetComponent<BoltEntity>().IsAttached)
        {
            BoltNetwork.Attach(gameObject);
        }
        
        state.Bool = true;

    }

}
