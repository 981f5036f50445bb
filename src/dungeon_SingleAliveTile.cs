using UnityEngine;
using FMODUnity;
using Bolt;


/// <summary>
/// One flying tile. The server gives it velocity, syncs its state through rbodySync, and disables
/// it for reuse when it is destroyed.
/// </summary>
public class dungeon_SingleAliveTile : MonoBehaviour
{
	#region Fields

	[SerializeField]
	private IC_Destructible destructable;
	[SerializeField]
	private IC_Particle particle;
	[SerializeField]
	private BoltSyncronizeRigidbody rbodySync;

	[FMODUnity.EventRefAttribute]
	[SerializeField]
	private string breakSnd;
    #endregion

    #region Methods

    /// <summary>
    /// Moves this tile along a path towards a target. It uses its own position as a starting point and target as 
    /// end point.
    /// </summary>
    /// <param name="target">Target of the movement</param>
    public void Init(Transform target, float speed)
    {
		Vector3 dir;
		if (target != null)
		{
			dir = target.position - transform.position;
		}
		else
		{
			// With no target, the tile flies along its facing. The
			// y component is then flattened.
			dir = transform.forward;
		}
        // Keeps the flight horizontal. Normalizing after this gives a constant ground speed.
        dir.y = 0;
        dir.Normalize();

		this.GetComponent<Collider>().enabled = true;
		// The collider stays off until launch, so the tile cannot hit anything while it rises.
		this.GetComponent<Rigidbody>().velocity = dir * speed;

		if (destructable == null)
			destructable = GetComponent<IC_Destructible>();
		if (particle == null)
			particle = GetComponent<IC_Particle>();
		if (rbodySync == null)
			rbodySync = GetComponent<BoltSyncronizeRigidbody>();
    }

	private void OnEnable()
	{
		// Server or offline only. The sync call tells the clients to re-enable destructibility.
		if(BoltNetwork.IsRunning && !BoltNetwork.IsClient)
		{
			rbodySync.TriggerStateChange(true, false);
			destructable.Enable();
		}
	}

	private void Start()
	{
		// Enable rotation on the visual
		GetComponentInChildren<RotationAroundAxis>().enabled = true;

		// Subscribed once in Start because OnEnable runs again on every pool reuse. OnDestroy
		// removes both handlers.
		destructable.OnDestructed += TriggerStateChange;
		rbodySync.OnActivation += TriggerRecieved;

		if (BoltNetwork.IsRunning && BoltNetwork.IsClient)
			destructable.Disable();
	}

	private void OnDestroy()
	{
		destructable.OnDestructed -= TriggerStateChange;
		rbodySync.OnActivation -= TriggerRecieved;
	}

	public void TriggerStateChange(GameObject go)
	{
		if(BoltNetwork.IsRunning && !BoltNetwork.IsClient)
		{
			RuntimeManager.PlayOneShot(breakSnd, transform.position);
			rbodySync.TriggerStateChange(false, true);
			// Deactivating hands the tile back to the spawner's pool instead of destroying it.
			gameObject.SetActive(false);
		}
	}

	public void TriggerStateChange(bool active, bool spawnAOE)
	{
		if (BoltNetwork.IsRunning && !BoltNetwork.IsClient)
		{
			rbodySync.TriggerStateChange(active, spawnAOE);
		}
	}


	/// <summary>
	/// Runs on every peer. spawnAOE plays the burst effect and triggers the area hit, and active
	/// alone re-arms the tile.
	/// </summary>
	private void TriggerRecieved(bool active, bool spawnAOE)
	{
		if(spawnAOE)
		{
			RuntimeManager.PlayOneShot(breakSnd, transform.position);
			particle.ForceSpawnParticles();
			GetComponent<InteractableCollider>().ExternalTrigger(this.gameObject, true);
		}
		else
		{
			if(active)
			{
				destructable.Enable();
			}
		}
	}

	#endregion
}
