/*
 * Moves a bar visual between an open and a closed point on a timed cycle. Once ready, Update reads
 * timer and state from a BoltSyncronizeTimer when one is present, or else counts local time. It
 * then runs DoorLogic to flip the state when a duration ends, and CheckDoorState to move the
 * visual and to leave the starting Offset phase. In a session only the server writes new states
 * into the synchronizer, and clients with one adopt what it holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Bolt;

public class DungeonBars : Saveable_Entity
{
	#region Fields

	[SerializeField]
	private bool startClosed = true;
	public float openDuration = 4f;	// time this bar is open
	public float closeDuration = 4f;	// time this bar is close blocking the way
	public float speed = 6f;
	/// <summary>
	/// startOffset is how long, measured on timer, the bar stays in the Offset phase before its
	/// first Open or Closed state.
	/// </summary>
	[Header("Settings")]
	[SerializeField]
	private float startOffset;
	public bool loop = true;	// Ignored if Independent is set to false. Loops repeatedly? Or just once per player
	public bool independent = true; // If extrenal trigger state interferes.

	[Header("What blocks the bar")]
	[SerializeField]
	private LayermaskVariable blockingMask;

	[Header("Positions")]
	[SerializeField]
	private Transform visual;
	[SerializeField]
	private Transform openPos;
	[SerializeField]
	private Transform closePos;

	[Header("Audio")]
	[FMODUnity.EventRefAttribute]
	[SerializeField]
	private string openSound;
	[FMODUnity.EventRefAttribute]
	[SerializeField]
	private string closeSound;

	private float timeToOpenBar = 0f;
	private bool suspenced; // Do we listen to external events, if not independent

	/// <summary>
	/// startOpen beats startClosed in Init and picks Open over Closed when the Offset phase ends.
	/// </summary>
	[Header("Start Settings")]
	[SerializeField]
	private bool startOpen;

	/// <summary>
	/// Offset is the starting phase, and Delay sets it again, so every peer begins the cycle from
	/// there.
	/// </summary>
	private State state = State.Offset;
	private float timer = 0f;
	private BoltSyncronizeTimer syncronizer;

	private bool ready;

	private enum State
	{
		Open,
		Closed,
		Offset
	}
	#endregion


	#region Methods
	/// <summary>
	/// Waits about two seconds before enabling the bar. Clients subtract half their ping plus
	/// boltDelay: ping 0.2 with boltDelay 0 gives a 1.9 s wait. The absolute value keeps the wait
	/// non-negative.
	/// </summary>
	private IEnumerator Delay(float boltDelay)
	{
		float ping = 0;
		if (BoltNetwork.IsClient)
		{
			ping = BoltNetwork.Server.PingNetwork;
			ping /= 2;
		}
		if (BoltNetwork.IsClient)
			yield return new WaitForSeconds(Mathf.Abs(2f - (ping + boltDelay)));
		else
			yield return new WaitForSeconds(2f);

		// Single player keeps state and timer locally, as offline: its level entities are not
		// attached, so the synchronizer never ticks.
		state = State.Offset;
		if (!BoltNetwork.IsSinglePlayer)
			syncronizer = GetComponent<BoltSyncronizeTimer>();
		// Only the server restarts the shared timer and publishes Offset; clients pick these up in
		// Update.
		if (BoltNetwork.IsServer && syncronizer != null)
        {
			syncronizer.ResetTimer();
			syncronizer.state.EnumState = (int)State.Offset;
		}
		ready = true;
	}

	public override void Init()
	{
		if(!initialized)
			base.Init();

		// With neither flag set, the visual keeps its scene position.
		if (startOpen)
		{
			visual.position = openPos.position;
		}
		else if (startClosed)
		{
			visual.position = closePos.position;
		}
	}

	private void Start()
	{
		if (!BoltNetwork.IsRunning)
		{
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
			{
				if (visual == null)
					Debug.LogError("Dungeon bar -> <color=red>Visual is not assigned!</color>");
				if (openPos == null)
					Debug.LogError("Dungeon bar -> <color=red>Open position is not assigned!</color>");
				if (closePos == null)
					Debug.LogError("Dungeon bar -> <color=red>Close position is not assigned!</color>");
			}
			Init();
			// Offline, only independent bars become ready; the others stay at their Init position.
			if (independent)
				ready = true;
		}
		else if (BoltNetwork.IsRunning)
		{
			Init();
			StartCoroutine(Delay(0f));


		}
	}

	private void Update()
	{
		if (!ready)
			return;

		// With a synchronizer, both values are overwritten every frame from the networked state,
		// so only the server's writes take effect.
		if (BoltNetwork.IsRunning && syncronizer != null)
		{
			timer = syncronizer.state.Time;
			state = (State)syncronizer.state.EnumState;
		}
		else
		{
			timer += Time.deltaTime;
		}

        DoorLogic();

		CheckDoorState();
	}

	/// <summary>
	/// Once the current phase's duration has elapsed, the server writes the opposite state and
	/// restarts the shared timer. A peer without a synchronizer switches locally. A client with one
	/// only plays the sound. Offset is handled in CheckDoorState.
	/// </summary>
	private void DoorLogic()
	{
		// Are we are in Open state
		if (state == State.Open && timer >= openDuration)
		{

			// Notify clients of state change when we are server
			if (BoltNetwork.IsServer && syncronizer != null)
			{
				syncronizer.ResetTimer();
				syncronizer.state.EnumState = (int)State.Closed;
			}
			// IF there is no peers then change state locally 
			else if (syncronizer == null)
			{
				// Close the door
				timer = 0f;
				state = State.Closed;
			}

			PlayAudio(closeSound);
		}
		else if (state == State.Closed && timer >= closeDuration)
		{
			if (BoltNetwork.IsServer && syncronizer != null)
			{
				syncronizer.ResetTimer();
				syncronizer.state.EnumState = (int)State.Open;

			}
			else if(syncronizer == null)
			{
				// Open the door
				timer = 0f;
				state = State.Open;
			}

			PlayAudio(openSound);
		}

    }

	private void CheckDoorState()
	{
		switch (state)
		{
			case State.Open:

				visual.position = Vector3.MoveTowards(visual.position, openPos.position, Time.deltaTime * speed);
				break;
			case State.Closed:
                // While the raycast hits something, a closing bar halts where it is and resumes
                // once clear, and the timer keeps running.
                if (!SomethingIsBlocking())
                    visual.position = Vector3.MoveTowards(visual.position, closePos.position, Time.deltaTime * speed);
				break;
			case State.Offset:
				// Example: with startOffset 1.5 and startOpen false, after 1.5 s the bar enters
				// Closed with a reset timer, stays closed for closeDuration, then opens.
				if (timer >= startOffset)
				{
					if(BoltNetwork.IsServer && syncronizer != null)
					{
                        if(startOpen)
                        {
							syncronizer.state.EnumState = (int)State.Open;
                        }
                        else
                        {
							syncronizer.state.EnumState = (int)State.Closed;
                        }

						syncronizer.ResetTimer();
					}
					else if(syncronizer == null)
					{
                        if(startOpen)
                        {
                            state = State.Open;
                        }
                        else
                        {
							state = State.Closed;
						}

						timer = 0;
					}

				}
				break;
			default:
				break;
		}
	}
    
	private bool SomethingIsBlocking()
    {
		// Casts 2.5 units upward from the object's origin against blockingMask.
		if (Physics.Raycast(transform.position, transform.up, 2.5f, blockingMask.Variable))
		{
            return true;
        }

        return false;
    }

	private void PlayAudio(string clip)
	{
		FMODUnity.RuntimeManager.PlayOneShot(clip, transform.position);
	}
	#endregion
}
