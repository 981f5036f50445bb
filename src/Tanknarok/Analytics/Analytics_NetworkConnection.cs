/*
 * Times how long a quick-join attempt lasts and reports how it ended. Start subscribes to three
 * InitBolt events, and OnDestroy removes them. Entering quick join resets and starts the timer,
 * and Update adds frame time while it runs. The first connection, single-player start or
 * online-server start then ends the attempt and reports that result with the elapsed seconds.
 */
using UnityEngine;

namespace Tanknarok.Analytics
{
	public class Analytics_NetworkConnection : MonoBehaviour
	{
		private float quickJoinWaitTimer = 0f;
		private bool quickJoinInProgress = false;
		
		void Start()
		{
			InitBolt.OnInitBoltStateChanged += OnInitBoltStateChanged;
			InitBolt.OnConnectionStateChanged += OnConnectionStateChanged;
			InitBolt.OnBoltStateChanged += OnBoltStateChanged;
		}

		private void OnDestroy()
		{
			InitBolt.OnInitBoltStateChanged -= OnInitBoltStateChanged;
			InitBolt.OnConnectionStateChanged -= OnConnectionStateChanged;
			InitBolt.OnBoltStateChanged -= OnBoltStateChanged;
		}

		private void Update()
		{
			if (quickJoinInProgress)
			{
				// The timer grows only while an attempt is running. For example, 120 frames of
				// 1/60 s report 2 seconds.
				quickJoinWaitTimer += Time.deltaTime;
			}
		}

		private void OnInitBoltStateChanged(InitBolt.InitBoltState initState)
		{
			if (initState == InitBolt.InitBoltState.OnEnterQuickJoin)
			{
				quickJoinWaitTimer = 0f;
				quickJoinInProgress = true;
			}
		}

		private void OnConnectionStateChanged(InitBolt.ConnectionState connectionState)
		{
			// State changes outside a quick join are ignored, so each attempt reports at most one
			// result.
			if (!quickJoinInProgress) return;
			if (connectionState == InitBolt.ConnectionState.CONNECTED)
			{
				EndQuickJoinSequence(Analytics_States.QuickJoinState.connected);
			}
		}
		
		private void OnBoltStateChanged(InitBolt.BoltState boltState)
		{
			if (!quickJoinInProgress) return;

			if (boltState == InitBolt.BoltState.StartingSinglePlayer)
			{
				EndQuickJoinSequence(Analytics_States.QuickJoinState.quit);
			}
			else
			{
				if (boltState == InitBolt.BoltState.StartingOnlineServer)
				{
					EndQuickJoinSequence(Analytics_States.QuickJoinState.started_server);
				}
			}
		}

		private void EndQuickJoinSequence(Analytics_States.QuickJoinState result)
		{
			Analytics_Manager.RegisterFinishQuickJoin(result, quickJoinWaitTimer);
			// Clearing the flag stops the timer and makes further changes ignored until the next
			// quick join begins.
			quickJoinInProgress = false;
		}
	}
}
