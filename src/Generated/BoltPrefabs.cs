// Stands for the code Bolt generated from the game's network asset: the ids of the network prefabs.
using Bolt;

public static class BoltPrefabs
{
    public static readonly PrefabId Player_Tank = new PrefabId(1);
    public static readonly PrefabId NPC_Tank = new PrefabId(2);
    public static readonly PrefabId Shot_BHG = new PrefabId(3);
    public static readonly PrefabId Shot_ControlledMissile = new PrefabId(4);
    public static readonly PrefabId Shot_IonCannon = new PrefabId(5);
    public static readonly PrefabId Bolt_Krokogator = new PrefabId(6);
    public static readonly PrefabId dungeon_FlyingTiles_Single = new PrefabId(7);
}
