using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: builds the scenes, runs frames and reads commands from standard input, one a
/// line: frames N, press P ACTION, release P ACTION, key KEY (down, or up again), debug LEVEL (the
/// debug feature level: ALL, INDIVIDUAL or NONE), quit. The first scene is the one the build starts with,
/// or the registered scene named by the first argument, as the Unity editor plays any scene. Besides what
/// the game logs, it prints the states and events the game raises on its way.
/// </summary>
public static class Program
{
    private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    private static GameManager gameManager;
    private static string networkText;
    private static string sceneName;

    public static void Main(string[] args)
    {
        Scenes.Register();
        Watch();
        SceneManager.LoadScene(args.Length > 0 ? args[0] : Scenes.FirstScene);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            switch (words[0])
            {
                case "frames":
                    EngineLoop.RunFrames(int.Parse(words[1]));
                    break;
                case "press":
                    ReInput.players.GetPlayer(int.Parse(words[1])).Press(words[2]);
                    break;
                case "release":
                    ReInput.players.GetPlayer(int.Parse(words[1])).Release(words[2]);
                    break;
                case "key":
                    KeyCode key = Enum.Parse<KeyCode>(words[1]);
                    bool down = keysDown.Add(key);
                    if (!down)
                    {
                        keysDown.Remove(key);
                    }
                    Input.SetKey(key, down);
                    break;
                case "debug":
                    Debug_FeatureSelect.featureLevel = Enum.Parse<Debug_FeatureSelect.FeatureLevel>(words[1]);
                    break;
                case "quit":
                    return;
                default:
                    Console.WriteLine("Unknown command: " + line);
                    break;
            }
        }
    }

    private static void Watch()
    {
        GameInitializer.OnInitStateChanged += state => Console.WriteLine("Init state: " + state);
        Scenes.TankList.OnTankAdded += tank => Console.WriteLine("Tank joined: " + tank.Player);
        Scenes.TankList.OnTankRemoved += tank => Console.WriteLine("Tank left: " + tank.Player);
        Scenes.TankList.OnTankAdded += tank =>
        {
            tank.Tank.OnHonk += () => Console.WriteLine("Honk: " + tank.Player);
            tank.Tank.OnTankDeath += dead => Console.WriteLine("Tank destroyed: " + tank.Player);
            tank.Tank.GetComponent<TankShooting>().OnInstallNewWeapon += weapon => Console.WriteLine(tank.Player + " installs " + weapon.weaponName);
            tank.Tank.OnDamageTaken += damage => Console.WriteLine(tank.Player + " hit by " + damage.Attacker + " (weapon " + damage.WeaponID + "), health " + tank.Health);
        };
        LevelManager.OnThemeChanged += theme => Console.WriteLine("Theme: " + theme);
        ControlSchemeDetecter.OnControlSchemeChanged += (scheme, type) => Console.WriteLine("Control scheme: " + scheme + " " + type);
        ColorMenu.OnColorChange += tank => Console.WriteLine("Colour of " + tank.Player + ": " + tank.ColorKey);
        LevelManager.OnLevelFinishLoading += (theme, level) => Console.WriteLine("Level loaded: " + theme + " " + level);
        Tanknarok_Achievements.OnUnlockAchievement += achievement => Console.WriteLine("Achievement unlocked: " + achievement);
        Tanknarok_Achievements.OnStatUpdated += (stat, value) => Console.WriteLine("Stat " + stat + ": " + value);
        MenuNavigation.OnToggleMenu += open => Console.WriteLine("Pause menu " + (open ? "open" : "closed"));
        Scenes.Scores.OnScoreUpdated += player => Console.WriteLine("Round won by " + player + ", scores: " + string.Join(" ", Scenes.Scores.Variable));
        InitBolt.OnBoltStateChanged += state => Console.WriteLine("Bolt state: " + state);
        InitBolt.OnInitBoltStateChanged += state => Console.WriteLine("Connection: " + state);
        EngineLoop.EndOfFrame += () =>
        {
            if (SceneManager.GetActiveScene().name != sceneName)
            {
                sceneName = SceneManager.GetActiveScene().name;
                Console.WriteLine("Scene: " + sceneName);
            }
            // The connection text InitBoltUI sets.
            GameObject info = GameObject.Find("Network Info Text");
            string text = info != null ? info.GetComponent<TMPro.TextMeshProUGUI>().text : null;
            if (!string.IsNullOrEmpty(text) && text != networkText)
            {
                networkText = text;
                Console.WriteLine("Network text: " + text);
            }
            // The game manager lives in a scene: its loop-state event is watched once it exists.
            GameManager current = UnityEngine.Object.FindObjectOfType<GameManager>();
            if (current != null && current != gameManager)
            {
                gameManager = current;
                gameManager.OnGameLoopStateChanged += state => Console.WriteLine("Game loop state: " + state);
            }
        };
    }
}
