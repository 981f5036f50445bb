/*
 * Keeps a controllable missile in step across a Bolt session. It turns the missile component's
 * local callbacks into network events and acts on those events when they arrive. A hit sends a
 * destroy request to the server, which hides the shot, deals damage and waits for client
 * confirmations before the real DestroyShot. A deactivation makes the server destroy the entity. A
 * spawn event assigns the owner, links the missile to that player's weapon and launches it. The
 * server also despawns the missile when LevelManager reports a loaded scene.
 */
using Bolt;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tanknarok.Network
{
	[RequireComponent(typeof(SC_ControlledMissileBehaviour))]
	public class Network_ControlledMissileBehaviour : Bolt.GlobalEventListener
	{
		[SerializeField] private TankPropertiesList tanks;
		private SC_ControlledMissileBehaviour controlledMissile;
		private WC_ControlledMissile cmWeapon;
		private LevelManager levelManager;
		/// <summary>
		/// Counts client confirmations for this missile. The count is compared with the number of
		/// connections to decide when to destroy the shot for real.
		/// </summary>
		private int readyClients = 0;
		/// <summary>
		/// Set by a scene-load despawn or by the first destroy request. Once set, later destroy
		/// requests are ignored and the server sends no deactivate event.
		/// </summary>
		private bool recievedDestroyEvent = false;


		private void Start()
		{
			// Fetching the component here subscribes its three callbacks before any event or spawn
			// can rely on them.
			GetControlledMissile();

			// Only the server listens for scene loads. OnDestroy checks the same condition before
			// unsubscribing.
			if(BoltNetwork.IsServer)
			{
				levelManager = FindObjectOfType<LevelManager>();
				levelManager.OnSceneLoaded += DespawnMissile;
			}

			readyClients = 0;
		}

		private void OnDestroy()
		{
			if(BoltNetwork.IsServer)
			{
				levelManager.OnSceneLoaded -= DespawnMissile;
			}
		}

		void DespawnMissile(Theme theme)
		{
			recievedDestroyEvent = true;

			// A single-player session or an unattached entity is removed with a plain Destroy. An
			// attached entity on the server goes through BoltNetwork.Destroy.
			if(BoltNetwork.IsSinglePlayer || !GetComponent<BoltEntity>().IsAttached)
			{
				Destroy(gameObject);
			}
			else if(BoltNetwork.IsServer)
			{
				BoltNetwork.Destroy(gameObject);
			}
		}
		
		public override void OnEvent(DestroyedControlledMissileOnClientEvent evnt)
		{
			// Global events reach every missile listener, so the network id picks out this
			// missile.
			if(GetComponent<BoltEntity>().NetworkId != evnt.ID)
			{
				return;
			}
			
			readyClients++;
			// For example, with two connections the second matching confirmation triggers
			// DestroyShot at the missile's current position.
			if(readyClients >= Network_ConnectionManager.Connections.Count)
			{
				controlledMissile.DestroyShot(transform.position);
			}
		}

		public override void OnEvent(DestroyControlledMissileEvent evnt)
		{
			// Only the first destroy request for this missile acts, and none act after a
			// scene-load despawn.
			if(GetComponent<BoltEntity>().NetworkId != evnt.ID || recievedDestroyEvent)
			{
				return;
			}
			recievedDestroyEvent = true;
			controlledMissile.FakeDestroyShot();
			
			if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
				Debug.Log("<color=green>Recieve DestroyControlledMissileEvent</color>");
			
			// Damage is applied only on the server; the other steps in this handler run wherever
			// the event arrives.
			if(BoltNetwork.IsServer)
			{
				controlledMissile.DealDamageExternal(transform.position);
			}
			
			// With no connections, no confirmations can arrive, so the shot is destroyed
			// immediately.
			if(Network_ConnectionManager.Connections.Count <= 0)
			{
				controlledMissile.DestroyShot(transform.position);
			}
		}

		public override void OnEvent(DeactivateControlledMissileEvent evnt)
		{
			if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
				Debug.Log("<color=red>Missile Network ID: </color>" + GetComponent<BoltEntity>().NetworkId + " / " + evnt.ID);
			
			if(GetComponent<BoltEntity>().NetworkId != evnt.ID)
			{
				return;
			}

			// Only the server destroys the entity. Every receiver that matches the id still
			// unsubscribes and clears its reference below.
			if(BoltNetwork.IsServer)
			{
				BoltNetwork.Destroy(controlledMissile.gameObject);
			}
			// Clearing the reference makes GetControlledMissile fetch the component again and
			// subscribe its callbacks again, so the old subscriptions go first.
			controlledMissile.OnClientMissileDestroy -= TriggerDestroyClientControlledMissileEvent;
			controlledMissile.OnMissileDestroy -= TriggerDestroyControlledMissileEvent;
			controlledMissile.OnDeactivate -= TriggerDeativateControlledMissileEvent;
			controlledMissile = null;
		}

		private void TriggerDestroyControlledMissileEvent()
		{
			// An object that is inactive in the hierarchy sends no destroy request.
			if(!gameObject.activeInHierarchy)
			{
				return;
			}
			
			if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
				Debug.Log("<color=green>TriggerDestroyControlledMissileEvent</color>");
			// Sent reliably and in order to the server only. It carries the owner and network id
			// so the server's handler can match this missile.
			DestroyControlledMissileEvent evnt = DestroyControlledMissileEvent.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
			evnt.Player = (int) controlledMissile.Owner;
			evnt.ID = GetComponent<BoltEntity>().NetworkId;

			evnt.Send();
		}

		private void TriggerDestroyClientControlledMissileEvent()
		{
			// Carries the same network id that the server's confirmation counter filters on.
			DestroyedControlledMissileOnClientEvent evnt = DestroyedControlledMissileOnClientEvent.Create(GlobalTargets.OnlyRaiseOnClientOnServer, ReliabilityModes.ReliableOrdered);
			evnt.Player = (int) controlledMissile.Owner;
			evnt.ID = GetComponent<BoltEntity>().NetworkId;

			evnt.Send();
		}

		private void TriggerDeativateControlledMissileEvent()
		{
			// Only the server sends a deactivate event, and only while no destroy or despawn has
			// been recorded for this missile.
			if(BoltNetwork.IsServer && !recievedDestroyEvent)
			{
				DeactivateControlledMissileEvent evnt = DeactivateControlledMissileEvent.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
				evnt.Player = (int) controlledMissile.Owner;
				evnt.ID = GetComponent<BoltEntity>().NetworkId;

				evnt.Send();
			}
		}

		public override void OnEvent(SpawnedControlledMissileEvent evnt)
		{
			// This event matches this entity's network id against evnt.Owner, while the other
			// handlers compare against evnt.ID.
			if(GetComponent<BoltEntity>().NetworkId == evnt.Owner)
			{
				Players player = (Players) evnt.Player;
				GetControlledMissile().Owner = player;

				controlledMissile.UnderMyControl = true;
				// If GetWeapon returns null, the cast gives null. The else branch then points
				// every WC_ControlledMissile owned by this player at the missile.
				cmWeapon = (WC_ControlledMissile) tanks.GetTank(player).Tank.GetComponent<TankWeapons>().GetWeapon("ControlledMissile");
				if (cmWeapon!=null)
				{
					cmWeapon.Missile = GetControlledMissile();
					cmWeapon.ResetDummyTransform();
				}
				else {
					foreach (WC_ControlledMissile w in FindObjectsOfType<WC_ControlledMissile>()) {
						if (w.Owner == player) {
							w.Missile = GetControlledMissile();
							if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
								Debug.Log("Setting new Controlled Missile");
						}
					}
				}
				// Initialize, Activate and Launch run only after the owner, the control flag and
				// the weapon link are set.
				controlledMissile.Initialize();
				controlledMissile.Activate();
				controlledMissile.Launch();
			}
		}

		private SC_ControlledMissileBehaviour GetControlledMissile()
		{
			// The component is fetched lazily and subscribed once per fetch. The deactivate
			// handler clears the field, so the next call subscribes again.
			if(controlledMissile == null)
			{
				controlledMissile = GetComponent<SC_ControlledMissileBehaviour>();
				controlledMissile.OnClientMissileDestroy += TriggerDestroyClientControlledMissileEvent;
				controlledMissile.OnMissileDestroy += TriggerDestroyControlledMissileEvent;
				controlledMissile.OnDeactivate += TriggerDeativateControlledMissileEvent;
			}

			return controlledMissile;
		}
	}
}
