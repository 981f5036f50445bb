using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired;
using Tanknarok.Chat;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ChatTests : GameTest
{
    public ChatTests()
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
    }

    /// <summary>
    /// The key is down for exactly one frame and up again on the next, so code that reads key-down
    /// sees one press per call and no held key leaks into later steps.
    /// </summary>
    private static void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.RunFrame();
        Input.SetKey(key, false);
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// The frame after opening chat lets the input field come up and take focus before anything is
    /// typed, and the frame after typing lets the focused field's Update take the typed characters;
    /// nothing runs after the finish press, so callers run their own frames before checking.
    /// </summary>
    private static void Say(string message)
    {
        Press(0, RewiredInputStrings.generalStartChat);
        EngineLoop.RunFrame();
        Input.Type(message);
        EngineLoop.RunFrame();
        Press(0, RewiredInputStrings.chatTextFinish);
    }

    // The texts of the chat bubbles shown over the tanks, and of the chat window's lines.
    private static string[] Bubbles()
    {
        // Popups whose Text is empty are dropped, so a tank with no message showing adds nothing.
        return UnityEngine.Object.FindObjectsOfType<ChatPopup>().Select(popup => popup.GetComponentInChildren<Text>().text).Where(text => text != "").ToArray();
    }

    private static string[] Lines()
    {
        // One entry per chat window line, in the order FindObjectsOfType gives them.
        return UnityEngine.Object.FindObjectsOfType<ChatWindowElement>().Select(line => line.GetComponent<TMP_Text>().text).ToArray();
    }

    private static bool Parameter(Animator animator, string name)
    {
        // Reads the Animator's private name-to-value dictionary through the base class's Get; a
        // parameter never set, or set to false, gives false.
        var parameters = Get<Dictionary<string, object>>(animator, "parameters");
        return parameters.TryGetValue(name, out object value) && (bool)value;
    }

    private static EmojiPlayer[] Emoting()
    {
        // An emoji counts as playing while its Movement child has a scale other than zero.
        return UnityEngine.Object.FindObjectsOfType<EmojiPlayer>().Where(emoji => emoji.transform.Find("Movement").localScale != Vector3.zero).ToArray();
    }

    // An event from a peer, raised on every listener as Bolt does when it arrives.
    private static void Arrive(Bolt.Event evnt)
    {
        // With these flags only a non-public instance Raise is found; it is then invoked once per
        // listener, with that listener as its one argument.
        MethodInfo raise = typeof(Bolt.Event).GetMethod("Raise", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var listener in UnityEngine.Object.FindObjectsOfType<BoltInternal.GlobalEventListenerBase>())
        {
            raise.Invoke(evnt, new object[] { listener });
        }
    }

    private static TankPropertiesContent RemoteTank()
    {
        // Five frames run before the lookup so the tank list has taken in the new tank, which is
        // read back as PLAYER2.
        BoltNetwork.Instantiate(BoltPrefabs.Player_Tank, new ProtocolTokens.TankSettings { playerID = 1, nickname = "Remote", spawningOrder = 1, colorKey = "blue" });
        EngineLoop.RunFrames(5);
        return Scenes.TankList.GetTank(Players.PLAYER2);
    }

    [Fact]
    public void QuickChatKeyPairPopsItsMessageOnceAndPeersEventsReplayOnlyAsTheirKind()
    {
        Key(KeyCode.Alpha1);
        Key(KeyCode.Alpha2);
        EngineLoop.RunFrames(10);
        // The Alpha1 then Alpha2 pair shows one bubble, "Nice one", over the local tank.
        Assert.Equal(new[] { "Nice one" }, Bubbles());
        // A quick chat gives a bubble only, with no emoji playing.
        Assert.Empty(Emoting());

        // A second pair within the lock between messages says nothing.
        Key(KeyCode.Alpha1);
        Key(KeyCode.Alpha1);
        Assert.Equal(new[] { "Nice one" }, Bubbles());

        // The peer's quick chat with option 3 and its emote with option 5 arrive only as events,
        // with no network.
        QuickChatEvent quick = QuickChatEvent.Create(Bolt.GlobalTargets.Others);
        quick.ChatOptionIndex = 3;
        Arrive(quick);
        EmoChatEvent emote = EmoChatEvent.Create(Bolt.GlobalTargets.Others, Bolt.ReliabilityModes.ReliableOrdered);
        emote.ChatOptionIndex = 5;
        Arrive(emote);
        EngineLoop.RunFrames(5);
        // Sorted because FindObjectsOfType gives no set order; the local "Nice one" stays beside
        // the peer's "GG".
        Assert.Equal(new[] { "GG", "Nice one" }, Bubbles().OrderBy(text => text));
        // Only the emote plays an emoji, and its option index picks the animator flag: index 5
        // sets "slot_5".
        Assert.True(Parameter(Assert.Single(Emoting()).GetComponent<Animator>(), "slot_5"));
    }

    [Fact]
    public void TypedChatShowsOnceOverTheTankAndInTheLogUntilTheFloodLimit()
    {
        // Opening chat makes the "Input Field" object and quitting removes it, with no frame run
        // in between.
        Press(0, RewiredInputStrings.generalStartChat);
        Assert.NotNull(GameObject.Find("Input Field"));
        Press(0, RewiredInputStrings.chatTextQuit);
        Assert.Null(GameObject.Find("Input Field"));

        Say("hi");
        EngineLoop.RunFrames(5);
        Assert.Equal(new[] { "hi" }, Bubbles());
        // Each line is the sender's name in a six-digit hex colour tag, then the message.
        Assert.Matches("^<color=#[0-9A-F]{6}>PLAYER1:</color> hi$", Assert.Single(Lines()));

        Say("two");
        Say("three");
        Say("four");
        EngineLoop.RunFrames(5);
        // Four lines with the yellow warning among them means that, beside "hi", only two of the
        // three new messages were logged, and "four" never shows as a bubble.
        Assert.Equal(4, Lines().Length);
        Assert.Contains("<color=yellow>Chat disabled for 2 seconds</color>", Lines());
        Assert.DoesNotContain("four", Bubbles());
    }

    [Fact]
    public void TypingIndicatorFollowsThePeerWhoTypes()
    {
        ManualChatTypingToggle typing = ManualChatTypingToggle.Create(Bolt.GlobalTargets.Others, Bolt.ReliabilityModes.ReliableOrdered);
        typing.Toggle = true;
        Arrive(typing);
        EngineLoop.RunFrame();

        TypingIndicator indicator = Assert.Single(UnityEngine.Object.FindObjectsOfType<TypingIndicator>(), i => Parameter(i.GetComponent<Animator>(), "Active"));
        Vector3 tank = Scenes.TankList.GetTank(Players.PLAYER1).Tank.transform.position;
        // The indicator stands at the exact screen point of PLAYER1's tank.
        Assert.Equal(Camera.main.WorldToScreenPoint(tank), indicator.transform.position);

        typing.Toggle = false;
        Arrive(typing);
        // No frame runs here, so switching the indicator off happens while the event is raised.
        Assert.False(Parameter(indicator.GetComponent<Animator>(), "Active"));
    }

    [Fact]
    public void EmoteRadialMenuPicksTheSegmentUnderTheMouseAndClosesWithThePauseMenu()
    {
        Player player = ReInput.players.GetPlayer(0);
        Input.SetMousePosition(new Vector3(400, 300, 0));
        player.Press(RewiredInputStrings.chatEmoToggle);
        // The menu opens with the mouse at (400, 300); moving to (360, 320), 40 left and 20 up the
        // screen, and releasing after that picks the segment that sets "slot_1".
        EngineLoop.RunFrame();
        Input.SetMousePosition(new Vector3(360, 320, 0));
        EngineLoop.RunFrame();
        player.Release(RewiredInputStrings.chatEmoToggle);
        EngineLoop.RunFrames(20);

        EmojiPlayer emoji = Assert.Single(Emoting());
        Assert.True(Parameter(emoji.GetComponent<Animator>(), "slot_1"));
        // An emote shows no chat bubble.
        Assert.Empty(Bubbles());

        // The pause menu opening while the radial menu is held closes it without a pick.
        EngineLoop.RunFrames(60);
        player.Press(RewiredInputStrings.chatEmoToggle);
        EngineLoop.RunFrame();
        Input.SetMousePosition(new Vector3(380, 340, 0));
        Press(0, RewiredInputStrings.generalOpenMenu);
        player.Release(RewiredInputStrings.chatEmoToggle);
        EngineLoop.RunFrames(5);
        Assert.False(Parameter(emoji.GetComponent<Animator>(), "slot_0"));
    }

    [Fact]
    public void KickMuteListsRemotePlayersAndBotsMutingDropsTheirChatAndKickingABotRemovesIt()
    {
        TankPropertiesContent remote = RemoteTank();
        AddBot();
        EngineLoop.RunFrames(5);
        Assert.NotNull(Scenes.TankList.GetTank(Players.PLAYER3));

        // Opens the pause menu and selects the entry two below the first, which brings up the kick
        // and mute rows.
        Press(0, RewiredInputStrings.generalOpenMenu);
        Press(0, RewiredInputStrings.menuDown);
        EngineLoop.RunFrame();
        Press(0, RewiredInputStrings.menuDown);
        Press(0, RewiredInputStrings.menuSelect);
        EngineLoop.RunFrame();

        // The local player gets no row; each row is named after the player's index, and its
        // buttons after one more: Row 1 holds Kick 2 and Mute 2.
        Assert.Null(GameObject.Find("Row 0"));
        Transform row = GameObject.Find("Row 1").transform;
        Assert.Equal("Remote", row.Find("Nickname").GetComponent<TMP_Text>().text);
        Assert.True(row.Find("Kick 2").GetComponent<Button>().interactable);
        Transform botRow = GameObject.Find("Row 2").transform;
        Assert.Equal(Scenes.TankList.GetTank(Players.PLAYER3).Nickname, botRow.Find("Nickname").GetComponent<TMP_Text>().text);

        // The rows are menu entries: down from the last row reaches Back, up from Back its mute button.
        Press(0, RewiredInputStrings.menuDown);
        EngineLoop.RunFrame();
        Press(0, RewiredInputStrings.menuDown);
        EngineLoop.RunFrame();
        Press(0, RewiredInputStrings.menuUp);
        // Down, down, up leaves the bot row's mute button highlighted, which the test reads as
        // yellow text.
        Assert.Equal(Color.yellow, botRow.Find("Mute 3").GetComponent<TMP_Text>().color);

        // Muting turns the button's text to "Unmute", and a message from player 1 then adds no
        // line.
        EventSystem.current.Click(row.Find("Mute 2").gameObject);
        Assert.Equal("Unmute", row.Find("Mute 2").GetComponent<TMP_Text>().text);
        ManualChatEvent message = ManualChatEvent.Create(Bolt.GlobalTargets.Others);
        message.PlayerID = 1;
        message.Message = "spam";
        Arrive(message);
        Assert.Empty(Lines());

        // A second click unmutes, and the same event raised again logs one line under the nickname
        // "Remote".
        EventSystem.current.Click(row.Find("Mute 2").gameObject);
        Arrive(message);
        Assert.Matches("^<color=#[0-9A-F]{6}>Remote:</color> spam$", Assert.Single(Lines()));

        // Kicking asks the connection manager to drop the player's connection, which no remote player has here;
        // a bot has no connection, and its tank goes.
        EventSystem.current.Click(row.Find("Kick 2").gameObject);
        EventSystem.current.Click(botRow.Find("Kick 3").gameObject);
        EngineLoop.RunFrames(5);
        // The remote tank is the same object as before the kick, while the bot's tank has gone
        // from the tank list.
        Assert.Same(remote, Scenes.TankList.GetTank(Players.PLAYER2));
        Assert.Null(Scenes.TankList.GetTank(Players.PLAYER3));
    }
}
