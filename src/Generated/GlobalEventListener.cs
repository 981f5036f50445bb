// Stands for the code Bolt generated from the game's network asset: the listeners with one OnEvent per event.
using BoltInternal;

namespace Bolt
{
    /// <summary>
    /// The class is abstract, so code listens by subclassing it. A subclass overrides only the
    /// overloads for the events it handles; every overload it leaves alone does nothing when
    /// called.
    /// </summary>
    public abstract class GlobalEventListener : GlobalEventListenerBase
    {
        /// <summary>
        /// The overloads differ only by parameter type. The compiler picks one from the argument's
        /// compile-time type, and virtual dispatch then runs the subclass override of that
        /// overload, so an override must name the exact event type.
        /// </summary>
        public virtual void OnEvent(AliveTileSpawnEvent evnt) { }
        public virtual void OnEvent(AllReadyEvent evnt) { }
        public virtual void OnEvent(AoERequestEvent evnt) { }
        public virtual void OnEvent(BHGSpawnedEvent evnt) { }
        public virtual void OnEvent(BackupChosenEvent evnt) { }
        public virtual void OnEvent(BackupHostUpdatedEvent evnt) { }
        public virtual void OnEvent(BioShotUpdateEvent evnt) { }
        public virtual void OnEvent(BioShotDestroyedEvent evnt) { }
        /// <summary>
        /// ClientConnectedButWaiting, like several types below, lacks an Event suffix; overrides
        /// must use each type name exactly as it appears here.
        /// </summary>
        public virtual void OnEvent(ClientConnectedButWaiting evnt) { }
        public virtual void OnEvent(ClientConnectedEvent evnt) { }
        public virtual void OnEvent(ClientConnectionInitializedEvent evnt) { }
        public virtual void OnEvent(ClientConnectionQueuedEvent evnt) { }
        public virtual void OnEvent(ClientDisconnectedEvent evnt) { }
        public virtual void OnEvent(ClientLoadedTheme evnt) { }
        public virtual void OnEvent(ClientRecievedAndTankInitialized evnt) { }
        public virtual void OnEvent(ClientStopWaitingToJoin evnt) { }
        public virtual void OnEvent(ColorAssignEvent evnt) { }
        public virtual void OnEvent(ColorChangeEvent evnt) { }
        public virtual void OnEvent(ConveyorUpdateEvent evnt) { }
        public virtual void OnEvent(CrusherAnticipateEvent evnt) { }
        public virtual void OnEvent(CurveFollowerUpdateEvent evnt) { }
        public virtual void OnEvent(DeactivateControlledMissileEvent evnt) { }
        public virtual void OnEvent(DestroyControlledMissileEvent evnt) { }
        public virtual void OnEvent(DestroyedControlledMissileOnClientEvent evnt) { }
        public virtual void OnEvent(DeathboxLaunchEvent evnt) { }
        public virtual void OnEvent(DebugLoadLevel evnt) { }
        public virtual void OnEvent(ElectricConnectionStartEvent evnt) { }
        public virtual void OnEvent(ElectricConnectionStopEvent evnt) { }
        public virtual void OnEvent(ElectricRingStartEvent evnt) { }
        public virtual void OnEvent(ElectricRingStopEvent evnt) { }
        public virtual void OnEvent(ElectricRingUpdateEvent evnt) { }
        public virtual void OnEvent(EmoChatEvent evnt) { }
        public virtual void OnEvent(EntityInitEvent evnt) { }
        public virtual void OnEvent(EntityRepeatInitEvent evnt) { }
        public virtual void OnEvent(ExistingHostMigrationInfoEvent evnt) { }
        public virtual void OnEvent(FallingHazardSpawnEvent evnt) { }
        public virtual void OnEvent(FloorSpikeUpdateEvent evnt) { }
        public virtual void OnEvent(FloorSpikeActivateEvent evnt) { }
        public virtual void OnEvent(HazardSpawnerInstantiateEvent evnt) { }
        public virtual void OnEvent(HazardSpawnerUpdateEvent evnt) { }
        /// <summary>
        /// A subclass method with this name but another parameter type, declared without override,
        /// adds a new overload and replaces none of these. Calls made through a GlobalEventListener
        /// reference never reach it.
        /// </summary>
        public virtual void OnEvent(HyperBeamActivationEvent evnt) { }
        public virtual void OnEvent(InitializeLevelManagerEvent evnt) { }
        public virtual void OnEvent(InitializeScoreEvent evnt) { }
        public virtual void OnEvent(InstallNewWeaponEvent evnt) { }
        public virtual void OnEvent(IonCannonActivationEvent evnt) { }
        public virtual void OnEvent(KillStatsEvent evnt) { }
        public virtual void OnEvent(LoadLevelEvent evnt) { }
        public virtual void OnEvent(LoadLobbyEvent evnt) { }
        public virtual void OnEvent(LoadThemeEvent evnt) { }
        public virtual void OnEvent(LoadedLevelEvent evnt) { }
        public virtual void OnEvent(ManualChatEvent evnt) { }
        public virtual void OnEvent(ManualChatTypingToggle evnt) { }
        public virtual void OnEvent(MenuUpdateEvent evnt) { }
        public virtual void OnEvent(MeteorControllerAnticipateEvent evnt) { }
        public virtual void OnEvent(MeteorControllerSpawnEvent evnt) { }
        public virtual void OnEvent(MovingSawbladeUpdateEvent evnt) { }
        public virtual void OnEvent(OrbitalStrikeInitEvent evnt) { }
        /// <summary>
        /// Each event type has its own overload, even where types look related, so handling several
        /// events means overriding each one separately.
        /// </summary>
        public virtual void OnEvent(PingOverviewEvent evnt) { }
        public virtual void OnEvent(PlayerConnectEvent evnt) { }
        public virtual void OnEvent(PlayerDisconnectEvent evnt) { }
        public virtual void OnEvent(PowerupPickupEvent evnt) { }
        public virtual void OnEvent(PreloadThemeEvent evnt) { }
        public virtual void OnEvent(QuickChatEvent evnt) { }
        public virtual void OnEvent(ReadyUpEvent evnt) { }
        public virtual void OnEvent(ResumeGameEvent evnt) { }
        public virtual void OnEvent(RollingHazardStartEvent evnt) { }
        public virtual void OnEvent(RollingHazardStopEvent evnt) { }
        public virtual void OnEvent(RollingHazardUpdateEvent evnt) { }
        public virtual void OnEvent(SpawnedControlledMissileEvent evnt) { }
        public virtual void OnEvent(SpawnedIonCannonEvent evnt) { }
        public virtual void OnEvent(StartCountdownEvent evnt) { }
        public virtual void OnEvent(TankDespawnedEvent evnt) { }
        public virtual void OnEvent(TankHealthChangeEvent evnt) { }
        public virtual void OnEvent(TankHonkEvent evnt) { }
        public virtual void OnEvent(TankShootEvent evnt) { }
        public virtual void OnEvent(TankShootStopEvent evnt) { }
        public virtual void OnEvent(TankSpawnedEvent evnt) { }
        public virtual void OnEvent(ToggleSessionPrivacyEvent evnt) { }
        public virtual void OnEvent(UpdateScoreEvent evnt) { }
        /// <summary>
        /// The bodies are empty, so an override does not need to call base. A new event type needs
        /// its own overload added here before any listener can override it.
        /// </summary>
        public virtual void OnEvent(VehicleSpawnEvent evnt) { }
    }
}
