/*
 * Mirrors a tank's weapon installs and shots from the server to clients over Bolt. On the server,
 * Awake hooks the TankShooting install, shoot and stop-shoot callbacks, and each one becomes an
 * event carrying the owner's player id. Every receiving instance acts only when that id matches
 * its own tank. Shoot and stop events go to each connection except the one found for this tank
 * through NetworkPlayerObjectRegistry. A received shot is replayed with the sender's turret
 * rotation and velocity multiplier.
 */
using Bolt;
using UnityEngine;
using UnityEngine.Serialization;

namespace Tanknarok.Network
{
	public class Network_TankShooting : GlobalEventListener
	{
		/// <summary>
		/// Current and previous barrel and addon ids, updated in SendInstallNewWeaponEvent.
		/// </summary>
		private int currentAddon;
		private int lastAddon;
		private int currentBarrel;
		private int lastBarrel;
		private TankShooting tankShooting;
		private BoltConnection boltConnection;
		/// <summary>
		/// Marks the connection lookup as done even when it returned null, so the lookup runs at
		/// most once per instance.
		/// </summary>
		private bool boltConnectionInitialized;

		private void Awake()
		{
			tankShooting = GetComponent<TankShooting>();
			// Only the server forwards local weapon actions. OnDestroy checks the same condition
			// before unhooking.
			if (BoltNetwork.IsServer)
			{
				tankShooting.OnInstallNewWeapon += SendInstallNewWeaponEvent;
				tankShooting.OnShootWeapon += OnShootWeapon;
				tankShooting.OnStopShootWeapon += OnStopShootWeapon;
			}
		}

		private void OnDestroy()
		{
			if (BoltNetwork.IsServer)
			{
				tankShooting.OnInstallNewWeapon -= SendInstallNewWeaponEvent;
				tankShooting.OnShootWeapon -= OnShootWeapon;
				tankShooting.OnStopShootWeapon -= OnStopShootWeapon;
			}
		}

		/// <summary>
		/// Records the current and previous barrel or addon ID, then tells every client which weapon
		/// was installed for this owner.
		/// </summary>
		private void SendInstallNewWeaponEvent(WeaponInstallation weaponInstallation)
		{
			if(BoltNetwork.IsClient)
				return;

			// Super variants share the regular slot's bookkeeping. Any type not listed leaves the
			// ids unchanged, and the event is still sent.
			switch(weaponInstallation.InstallationType())
			{
				case WeaponInstallation.InstallationTypeEnum.BARREL:
				case WeaponInstallation.InstallationTypeEnum.SUPERBARREL:
					lastBarrel = currentBarrel;
					// The id is read from TankShooting after the install, so it is the newly
					// installed barrel.
					currentBarrel = tankShooting.CurrentBarrelWeapon.ID;
					break;

				case WeaponInstallation.InstallationTypeEnum.ADDON:
				case WeaponInstallation.InstallationTypeEnum.SUPERADDON:
					lastAddon = currentAddon;
					currentAddon = tankShooting.CurrentAddonWeapon.ID;
					break;
			}

			// GlobalTargets.Others reaches everyone except the sender. Unlike the shoot events,
			// the owner's own connection is not skipped.
			InstallNewWeaponEvent evnt = InstallNewWeaponEvent.Create(GlobalTargets.Others, ReliabilityModes.ReliableOrdered);
			evnt.PlayerID = (int) tankShooting.Owner;
			evnt.WeaponID = weaponInstallation.weaponID;
			evnt.Send();
		}

		public override void OnEvent(InstallNewWeaponEvent evnt)
		{
			// Every tank's listener receives the event, and only the tank whose owner matches
			// installs the weapon.
			if(evnt.PlayerID == (int) tankShooting.Owner)
			{
				WeaponInstallation weaponInstallation = WeaponInstallationService.GetWeaponInstallationByName(evnt.WeaponID);
				tankShooting.SetWeapon(weaponInstallation, true, false);
			}
		}

		private void OnShootWeapon(TankShooting.WeaponType weaponType)
		{
			// Weapon types other than BARREL and ADDON send nothing.
			switch (weaponType)
			{
				case TankShooting.WeaponType.BARREL:
					TriggerTankShootEvent(TankShooting.WeaponType.BARREL);
					break;
					
				case TankShooting.WeaponType.ADDON:
					TriggerTankShootEvent(TankShooting.WeaponType.ADDON);
					break;
			}
		}

		private void TriggerTankShootEvent(TankShooting.WeaponType weaponType)
		{
			int playerID = (int) tankShooting.Owner;
			// Server time is read when the event is built, so every connection gets the same
			// timestamp for this shot.
			float serverTime = BoltNetwork.ServerTime;
			int weapon = (int) weaponType;
			Quaternion turretRotation = tankShooting.Turret.rotation;
			float velocityMultiplier = tankShooting.ShotVelocityMultiplier;
			bool lastShot = false;
			// Stays -1 only if the weapon type matches neither case below.
			int firedWeapon = -1;
			switch (weaponType)
			{
				case TankShooting.WeaponType.BARREL:
					firedWeapon = tankShooting.CurrentBarrelWeapon.ID;
					// A weapon that is empty at send time sets LastShot. Receivers then reset that
					// slot after firing.
					if (tankShooting.CurrentBarrelWeapon.IsEmpty())
					{
						lastShot = true;
					}

					break;
				case TankShooting.WeaponType.ADDON:
					firedWeapon = tankShooting.CurrentAddonWeapon.ID;
					if (tankShooting.CurrentAddonWeapon.IsEmpty())
					{
						lastShot = true;
					}

					break;
			}

			if (!boltConnectionInitialized)
			{
				// Finds the connection of the player who drives this tank, so that player is not
				// sent its own shots.
				boltConnection = NetworkPlayerObjectRegistry.GetNetworkPlayerConnection(GetComponent<TankBehaviour>());
				boltConnectionInitialized = true;
			}

			foreach (BoltConnection connection in Network_ConnectionManager.Connections)
			{
				// The player's own connection is skipped. When the lookup returned null, every
				// connection receives the event.
				if (boltConnection == null || connection != boltConnection)
				{
					TankShootEvent evnt = TankShootEvent.Create(connection, ReliabilityModes.ReliableOrdered);
					evnt.PlayerID = playerID;
					evnt.ServerTime = serverTime;
					evnt.WeaponType = weapon;
					evnt.TurretRotation = turretRotation;
					evnt.VelocityMultiplier = velocityMultiplier;
					evnt.FiredWeapon = firedWeapon;
					evnt.LastShot = lastShot;
					evnt.Send();
				}
			}
		}

		public override void OnEvent(TankShootEvent evnt)
		{
			if (evnt.PlayerID == (int) tankShooting.Owner)
			{
				if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
					Debug.Log("<color=blue>TRIGGER TANKSHOOTEVENT " + (Players) evnt.PlayerID + "</color>");
				// The sender's rotation applies only while the shot fires. The local rotation is
				// restored at the end, so this tank keeps its own aim.
				Quaternion lastTurretRotation = tankShooting.Turret.rotation;
				tankShooting.Turret.rotation = evnt.TurretRotation;
				tankShooting.ShotVelocityMultiplier = evnt.VelocityMultiplier;
				int firedWeapon = evnt.FiredWeapon;
				switch ((TankShooting.WeaponType) evnt.WeaponType)
				{
					case TankShooting.WeaponType.BARREL:
					{
						// When the receiver's current barrel id differs from the fired id, the
						// shot goes through FirePreviousBarrelWeapon with the sent id. LastShot is
						// not applied in that branch.
						if (tankShooting.CurrentBarrelWeapon.ID != firedWeapon)
						{
							tankShooting.FirePreviousBarrelWeapon(firedWeapon);
						}
						else
						{
							tankShooting.FireBarrelWeapon();
							if (evnt.LastShot)
							{
								tankShooting.ResetBarrelWeapon(false);
							}
						}

						break;
					}
					case TankShooting.WeaponType.ADDON:
					{
						if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
							Debug.Log("TankShootEvent -> ShootAddon");
						// The addon shot fires without comparing ids, unlike the barrel case.
						tankShooting.FireAddonWeapon();
						if (evnt.LastShot)
						{
							tankShooting.ResetAddonWeapon(false);
						}

						break;
					}
				}

				tankShooting.Turret.rotation = lastTurretRotation;
			}
		}

		private void OnStopShootWeapon(TankShooting.WeaponType weaponType)
		{
			switch (weaponType)
			{
				case TankShooting.WeaponType.BARREL:
					TriggerTankShootEventStop(TankShooting.WeaponType.BARREL);
					break;
				case TankShooting.WeaponType.ADDON:
					TriggerTankShootEventStop(TankShooting.WeaponType.ADDON);
					break;
			}
		}

		private void TriggerTankShootEventStop(TankShooting.WeaponType weaponType)
		{
			foreach (BoltConnection connection in Network_ConnectionManager.Connections)
			{
				// The same connection filtering as for shots applies, using the connection stored
				// by TriggerTankShootEvent.
				if (boltConnection == null || connection != boltConnection)
				{
					TankShootStopEvent evnt = TankShootStopEvent.Create(connection, ReliabilityModes.ReliableOrdered);
					evnt.PlayerID = (int) tankShooting.Owner;
					evnt.WeaponType = (int) weaponType;
					evnt.Send();
				}
			}
		}

		public override void OnEvent(TankShootStopEvent evnt)
		{
			if (evnt.PlayerID == (int) tankShooting.Owner)
			{
				TankShooting.WeaponType weaponType = (TankShooting.WeaponType)evnt.WeaponType;
				// Only a barrel stop has an effect here; an addon stop matches no case and does
				// nothing.
				switch (weaponType)
				{
					case TankShooting.WeaponType.BARREL:
						tankShooting.StopShootBarrelWeapon();
						break;
				}
			}
		}
	}
}
