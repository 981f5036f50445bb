using UnityEngine;
using UnityEngine.Events;
using Bolt;
using System;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// This mono behaviour is used on the entities within the game to synchronize translation, velocity and rotation. Low latency of 0.02f is advised.
/// </summary>
public class BoltSyncronizeRigidbody : EntityBehaviour<ISyncronizeRigidbodyState>
{
    PropertyCallback activeCallback;
    /// <summary>
    /// Arguments are (active, spawnAoe) taken from ObjectInfo.
    /// </summary>
    public Action<bool, bool> OnActivation;

    /// <summary>
    /// Sets proper transforms.
    /// Adds callback for state changes.
    /// </summary>
    public override void Attached()
    {
        this.activeCallback = new PropertyCallback(this.OnActiveStateChanged);

        // The first child is the render transform, so the prefab needs at least one child or
        // GetChild throws.
        state.SetTransforms(state.Transform, transform, transform.GetChild(0));
        // Only changes to ObjectInfo reach OnActiveStateChanged.
        state.AddCallback("ObjectInfo", this.activeCallback);

        // The attach token must be a LoadingObjectInfo; any other token type throws here on every
        // peer.
        ProtocolTokens.LoadingObjectInfo loadedToken = (ProtocolTokens.LoadingObjectInfo)entity.AttachToken;

        // Only clients register saveables, keyed by the token index; the object registered is
        // whichever holds the BoltEntity, this one or a parent.
        if (BoltNetwork.IsClient && GetComponent<Saveable_Entity>() != null)
        {
            if (GetComponent<BoltEntity>() != null)
            {
                BoltEntityLoadingCallbacks.AddSpawnedObject(this.gameObject, loadedToken.index);
            }
            else if (GetComponentInParent<BoltEntity>() != null)
            {
                BoltEntityLoadingCallbacks.AddSpawnedObject(GetComponentInParent<BoltEntity>().gameObject, loadedToken.index);
            }
        }
    }

    /// <summary>
    /// Clean up callbacks when entity is detached
    /// </summary>
    public override void Detached()
    {
        // Removes every callback on this state, not only activeCallback.
        state.RemoveAllCallbacks();
    }

    /// <summary>
    /// Toggle values that are synchronized throughout the network
    /// </summary>
    /// <param name="active"></param>
    /// <param name="spawnAoe"></param>
    public void TriggerStateChange(bool active, bool spawnAoe)
    {
        // Only the server writes ObjectInfo; elsewhere this does nothing, and the attach check
        // keeps state from being touched before Attached.
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
        {
            if (entity.IsAttached)
            {
                ProtocolTokens.VehicleToken token = new ProtocolTokens.VehicleToken();
                token.active = active;
                token.spawnAoe = spawnAoe;

                state.ObjectInfo = token;
            }
        }
    }

    /// <summary>
    /// When the entity gets enabled this code will send the current state throughout the network.
    /// </summary>
    public void OnEnable()
    {
        // OnEnable can run before Attached, hence the attach check; a re-enable is announced as
        // active without AOE.
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
        {
            if (entity.IsAttached)
            {
                ProtocolTokens.VehicleToken token = new ProtocolTokens.VehicleToken();
                token.active = true;
                token.spawnAoe = false;

                state.ObjectInfo = token;
            }
        }
    }

    /// <summary>
    /// Callback that handles the correct spawning of objects during a scene change
    /// </summary>
    /// <param name="state"></param>
    /// <param name="path"></param>
    /// <param name="arrayIndices"></param>
    public void OnActiveStateChanged(IState state, string path, ArrayIndices arrayIndices)
    {
        // Servers ignore the change; when Bolt is not running the callback still proceeds.
        if (BoltNetwork.IsRunning)
        {
            if (!BoltNetwork.IsClient)
            {
                return;
            }
        }

        try
        {
            // A token of another type throws InvalidCastException, which is caught so no
            // activation fires.
            ProtocolTokens.VehicleToken objectInfo = (ProtocolTokens.VehicleToken)((ISyncronizeRigidbodyState)state).ObjectInfo;

            if (objectInfo.active)
            {
                OnActivation?.Invoke(true, objectInfo.spawnAoe);
            }
            else
            {
                OnActivation?.Invoke(false, objectInfo.spawnAoe);
            }
        }
        catch (InvalidCastException)
        {

        }
    }
}
