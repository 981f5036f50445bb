using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

// A test of the game as the host runs it: the scenes from the host's builders, input through Rewired players.
public abstract class GameTest : EngineTest
{
    protected GameTest()
    {
        ResetGameStatics();
        Scenes.Register();
        if (!RealLevels)
        {
            QuietLevels();
        }
    }

    // Whether matches play the arenas with their hazards, level guns and props (LevelTests); the
    // other tests play them without, so nothing but what a test sets up meets its tanks.
    protected virtual bool RealLevels => false;

    // Each theme's arena as it loads from the level files, holding only its spawn points, powerup
    // station and scenery, registered where the game loads it. The files are read once for all tests.
    private static void QuietLevels()
    {
        foreach (var (path, text) in quietLevels.Value)
        {
            Resources.Register(path, new TextAsset(text));
        }
    }

    private static readonly Lazy<List<(string, string)>> quietLevels = new Lazy<List<(string, string)>>(() =>
    {
        string[] kept = { "SpawnLocations", "PowerupSpawn", "Scenery" };
        List<(string, string)> levels = new List<(string, string)>();
        foreach (Theme theme in Enum.GetValues(typeof(Theme)))
        {
            string path = "EditorLevels/" + theme + "/" + theme + "Arena";
            TextAsset level = Resources.Load<TextAsset>(path);
            if (level != null)
            {
                JObject data = JObject.Parse(level.text);
                data["objectInfo"] = new JArray(data["objectInfo"].Where(entity => kept.Contains((string)entity["ObjectID"])));
                data["objectsDataID"] = new JArray(data["objectsDataID"].Where(id => kept.Contains((string)id)));
                levels.Add((path, data.ToString()));
            }
        }
        return levels;
    });

    // Loads the first scene as the host does and runs to the start screen (WAITING_TO_START).
    protected static void Boot()
    {
        SceneManager.LoadScene(Scenes.FirstScene);
        EngineLoop.RunFrames(10);
    }

    // The game's statics outlive a scene, as in one Unity run: each test clears them and reruns the
    // type initializers (called directly, as reflection runs a type initializer only once).
    protected static void ResetGameStatics()
    {
        foreach (Type type in typeof(GameManager).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters)
            {
                continue;
            }
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    field.SetValue(null, null);
                }
            }
            if (type.TypeInitializer != null)
            {
                DynamicMethod rerun = new DynamicMethod("", null, Type.EmptyTypes, type.Module, true);
                ILGenerator il = rerun.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                rerun.Invoke(null, null);
            }
        }
    }

    // Hosts as the lobby's server pad does: no session can be made here, so it falls back to local
    // play, keeping the room properties InitBolt made. Tests raising online states by hand in local
    // play host first, so the listeners find what an online server has.
    protected static void HostOnce()
    {
        UnityEngine.Object.FindObjectOfType<InitBolt>().CreateServer();
        EngineLoop.RunFrames(10);
    }

    protected static void Press(int player, string action)
    {
        ReInput.players.GetPlayer(player).Press(action);
        EngineLoop.RunFrame();
        ReInput.players.GetPlayer(player).Release(action);
    }

    // A bot from the host's server menu, once its cooldown from the start is over: hold the
    // server-menu button and let go of add-bot.
    protected static TankBehaviour AddBot()
    {
        EngineLoop.RunFrames(30);
        Player host = ReInput.players.GetPlayer(0);
        host.Press(RewiredInputStrings.lobbyServerMenu);
        EngineLoop.RunFrame();
        Press(0, RewiredInputStrings.lobbyAddBot);
        EngineLoop.RunFrame();
        host.Release(RewiredInputStrings.lobbyServerMenu);
        return TankSpawner.NPCTanks[^1];
    }

    protected static void StartMatch()
    {
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Press(1, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        ReadyUp();
    }

    protected static void ReadyUp()
    {
        Press(0, RewiredInputStrings.lobbyReadyUp);
        Press(1, RewiredInputStrings.lobbyReadyUp);
        EngineLoop.RunFrames(600);
    }

    protected static void Kill(Players player)
    {
        Scenes.TankList.GetTank(player).Tank.Damage(new Damage(100, Players.NONE, 0, Damage.DamageType.HITPOINT, Vector3.zero));
    }
}
