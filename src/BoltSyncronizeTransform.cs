using UnityEngine;
using Bolt;

/// <summary>
/// This mono behaviour is used on the entities within the game to synchronize translation and rotation. Low latency of 0.02f is advised.
/// </summary>
public class BoltSyncronizeTransform : EntityBehaviour<ISyncronizeTransformState>
{
    /// <summary>
    /// Left empty, Attached falls back to this object's transform.
    /// </summary>
    public Transform simulateTransform;

    /// <summary>
    /// Set proper transforms on the entity.
    /// If no transform is assigned the game object's own transform is used.
    /// </summary>
    public override void Attached()
    {
        if (simulateTransform == null)
        {
            simulateTransform = transform;    
        }
        // The attach token must be a LoadingObjectInfo; any other type throws on every peer.
        ProtocolTokens.LoadingObjectInfo loadedToken = (ProtocolTokens.LoadingObjectInfo)entity.AttachToken;

        if (BoltNetwork.IsClient && GetComponent<Saveable_Entity>() != null)
        {
            // If the game object where this bolt entity is located on have a saveable component
            // Add that game object to a list so we can keep track of it when users save/load the game
            if (GetComponent<BoltEntity>() != null)
            {
                BoltEntityLoadingCallbacks.AddSpawnedObject(this.gameObject, loadedToken.index);
            }
            else if (GetComponentInParent<BoltEntity>() != null)
            {
                BoltEntityLoadingCallbacks.AddSpawnedObject(GetComponentInParent<BoltEntity>().gameObject, loadedToken.index);
            }
        }

        // One transform is used for both simulation and rendering, so there is no separate
        // smoothed child.
        state.SetTransforms(state.Transform, simulateTransform, simulateTransform);
    }


}
