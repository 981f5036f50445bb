using Bolt;
using System.Linq;
using UnityEngine;

/// <summary>
/// Initializes all seeds for projectiles in a network.
/// </summary>
public class Network_InitializeSeeds : GlobalEventListener
{
    [SerializeField]
    private IntVariableList orbitalSeeds;

    /// <summary>
    /// Represents the index that is being used to access the orbitalSeeds int list.
    /// The index increases for each magic orb that is being instantiated.
    /// </summary>
    [SerializeField]
    private IntVariable seedIndex;

    /// <summary>
    /// The range of seeds that will be created.
    /// </summary>
    [SerializeField]
    private int totalSeeds = 10;

    /// <summary>
    /// Kept alive across Bolt shutdown and startup so a client still receives the seeds when it
    /// reconnects.
    /// </summary>
    public override bool PersistBetweenStartupAndShutdown() { return true; }

    /// <summary>
    /// Runs on the receiving peer. Replaces the local seed list and index with the host's, so both
    /// sides draw the same orbital sequence.
    /// </summary>
    public override void OnEvent(OrbitalStrikeInitEvent evnt) {
        // Set seeds in int list orbitalSeeds
        string[] stringList = ((ProtocolTokens.OrbitalStrikeSeeds)evnt.Token).seeds.Split(',');
        // An empty seeds string splits into one empty entry, and Convert.ToInt32 throws on it, so
        // the sender must always send at least one value.
        int[] seeds = new int[stringList.Length];

        for (int i = 0; i < stringList.Length; i++)
            seeds[i] = System.Convert.ToInt32(stringList[i]);

        orbitalSeeds.Variable = seeds.ToList();

        // Set index in IntVariable seedIndex
        seedIndex.Variable = evnt.Index;
    }

    /// <summary>
    /// The index restarts at zero and the list gets local random seeds. These stay in use until a
    /// host event overwrites them.
    /// </summary>
    private void Start() {
        seedIndex.Variable = 0;
        InitRandomSeeds();

        Network_ConnectionManager.OnConnection += TriggerInitOrbitalEvent;
    }

    private void OnDestroy() {
        Network_ConnectionManager.OnConnection -= TriggerInitOrbitalEvent;
    }

    /// <summary>
    /// Adds 10 values even if totalSeeds is higher. Serialising then reads past the list, so
    /// totalSeeds must stay at or below the list length.
    /// </summary>
    private void InitRandomSeeds() {
        // Fill int list with random numbers within a range of 9999 (a lot of combinations)
        orbitalSeeds.Variable.Clear();
        for (int i = 0; i < 10; i++)
            orbitalSeeds.Variable.Add(Random.Range(0, 9999));
    }

    /// <summary>
    /// Triggers a 'Create Orbital' event that will be executed on all clients.
    /// A string of seeds will be sent as well.
    /// </summary>
    /// <param name="connection">The connection the event is sent to.</param>
    private void TriggerInitOrbitalEvent(BoltConnection connection) {
        // Only the host, or a peer with Bolt not running, builds and sends seeds. Clients and
        // single player return here.
        if (BoltNetwork.IsRunning && (BoltNetwork.IsClient || BoltNetwork.IsSinglePlayer)) {
            return;
        }

        ProtocolTokens.OrbitalStrikeSeeds token = new ProtocolTokens.OrbitalStrikeSeeds();

        // Adding seeds in string
        string seeds = "";
        // Joins the values with commas and no trailing comma. For example, seeds 12, 407 and 9
        // become "12,407,9".
        for (int i = 0; i < totalSeeds; i++) {
            seeds += orbitalSeeds.Variable[i];
            if (i < totalSeeds - 1)
                seeds += ",";
        }
        token.seeds = seeds;

        // Init and send event
        OrbitalStrikeInitEvent evnt = OrbitalStrikeInitEvent.Create(connection, ReliabilityModes.ReliableOrdered);
        evnt.Token = token;
        evnt.Index = seedIndex.Variable;
        evnt.Send();
    }
}
