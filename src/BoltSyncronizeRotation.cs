using UnityEngine;
using Bolt;
using System.Collections;

/// <summary>
///		This mono behaviour is used on the entities within the game to synchronize rotation. Low latency of 0.02f is advised.
///		Should be used for projectiles otherwise the flying path might fluctuate. Reaction time improvements are not likely.
/// </summary>
public class BoltSyncronizeRotation : EntityBehaviour<ISyncronizeRotationState>
{
    [SerializeField]
    private Transform simulateTransform;

    private void Start()
    {
        // Clients bind transforms after a delay; the server binds at once in Attached.
        if (BoltNetwork.IsRunning && BoltNetwork.IsClient)
        {
            StartCoroutine(Delay());
        }
    }

    private IEnumerator Delay()
    {
        // To fix the immediate rotation issue on the client side when spawning
        float ping = 0f;
        if (BoltNetwork.IsClient)
        {
            // Half of PingNetwork is taken as one-way time, e.g. 0.1 gives a wait of 2 - 0.05 =
            // 1.95 s.
            ping = BoltNetwork.Server.PingNetwork / 2f;
        }

        if (BoltNetwork.IsClient)
        {
            // Abs keeps the wait positive when half the ping exceeds 2, e.g. 2.5 gives 0.5 s.
            yield return new WaitForSeconds(Mathf.Abs(2f - ping));
        }
        else
        {
            yield return new WaitForSeconds(2f);
        }

        state.SetTransforms(state.Transform, simulateTransform, simulateTransform);
    }

    public override void Attached()
    {
        // Without an assigned transform the object's own transform is used.
        if (simulateTransform == null)
        {
            simulateTransform = transform;
        }

        ProtocolTokens.LoadingObjectInfo loadedToken = (ProtocolTokens.LoadingObjectInfo)entity.AttachToken;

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

        // On the server the same transform is simulated and rendered.
        if (BoltNetwork.IsServer)
        {
            state.SetTransforms(state.Transform, simulateTransform, simulateTransform);
        }
    }
}
