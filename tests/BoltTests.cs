using Bolt;
using UnityEngine;
using Xunit;

public class BoltTests : EngineTest
{
    private class Probe : GlobalEventListener
    {
        public int startsDone, healthChanges, themeLoads, kills;
        public bool singlePlayerAtStart;

        public override void BoltStartDone()
        {
            startsDone++;
            singlePlayerAtStart = BoltNetwork.IsRunning && BoltNetwork.IsServer && BoltNetwork.IsSinglePlayer;
        }

        public override void OnEvent(TankHealthChangeEvent evnt) => healthChanges++;

        public override void OnEvent(LoadThemeEvent evnt) => themeLoads++;

        public override void OnEvent(KillStatsEvent evnt)
        {
            kills++;
            KillStatsEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered).Send();
        }
    }

    private static Probe StartLocalPlay()
    {
        Probe probe = new GameObject("listener").AddComponent<Probe>();
        BoltLauncher.StartSinglePlayer();
        EngineLoop.RunFrame();
        return probe;
    }

    [Fact]
    public void LocalPlayStartsInALaterFrame()
    {
        Probe probe = new GameObject("listener").AddComponent<Probe>();
        BoltLauncher.StartSinglePlayer();
        Assert.Equal(0, probe.startsDone);

        EngineLoop.RunFrame();
        Assert.Equal(1, probe.startsDone);
        Assert.True(probe.singlePlayerAtStart);
    }

    [Fact]
    public void EventToEveryoneIsRaisedOnceNextFrameAndOneOnlyForClientsIsNot()
    {
        Probe probe = StartLocalPlay();
        TankHealthChangeEvent health = TankHealthChangeEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);
        health.HealthChange = -1;
        health.Send();
        LoadThemeEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered).Send();
        Assert.Equal(0, probe.healthChanges);

        EngineLoop.RunFrames(2);
        Assert.Equal(1, probe.healthChanges);
        Assert.Equal(0, probe.themeLoads);
    }

    [Fact]
    public void AHandlerThatSendsAgainIsRaisedOncePerFrame()
    {
        Probe probe = StartLocalPlay();
        KillStatsEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered).Send();

        EngineLoop.RunFrames(3);
        Assert.Equal(3, probe.kills);
    }
}
