using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: builds the scenes, runs frames and reads commands from standard input, one a
/// line: frames N, press P ACTION, release P ACTION, axis P ACTION VALUE, key KEY (down, or up again),
/// click NAME, mouse X Y, scroll D, type TEXT, plug P KIND, unplug P, debug LEVEL (the debug feature
/// level: ALL, INDIVIDUAL or NONE), quit (Unity's quit, as at the end of the input, or once the game
/// calls Application.Quit). The first scene is the one the build starts with,
/// or the registered scene named by the first argument, as the Unity editor plays any scene. Besides what
/// the game logs, it prints the states and events the game raises on its way.
/// </summary>
public static class Program
{
    private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    private static GameManager gameManager;
    private static Tanknarok.Chat.ManualChat chat;
    private static TrainCrossing crossing;
    private static bool errorShown;
    private static Sprite controlIcon;
    private static string networkText;
    private static string experienceText;
    private static string sceneName;
    private static string editorView;
    private static CameraStrategyManager cameraStrategies;
    private static string mutedPlayers = "";
    private static string splatPaint;

    public static void Main(string[] args)
    {
        Scenes.Register();
        Watch();
        SceneManager.LoadScene(args.Length > 0 ? args[0] : Scenes.FirstScene);

        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            // What follows the command word: a name or typed text, spaces inside kept.
            string rest = line.TrimStart().Substring(words[0].Length).TrimStart();
            // A handler that throws is logged, as Unity's console logs it, and the next command is read.
            try
            {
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
                    case "axis":
                        ReInput.players.GetPlayer(int.Parse(words[1])).SetAxis(words[2], Mathf.Clamp(float.Parse(words[3], CultureInfo.InvariantCulture), -1f, 1f));
                        break;
                    case "plug":
                        ReInput.controllers.Plug(ReInput.players.GetPlayer(int.Parse(words[1])), words[2]);
                        break;
                    case "unplug":
                        ReInput.controllers.Unplug(ReInput.players.GetPlayer(int.Parse(words[1])));
                        break;
                    case "mouse":
                        Input.SetMousePosition(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f));
                        break;
                    case "scroll":
                        Input.Scroll(float.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "type":
                        Input.Type(rest);
                        break;
                    case "click":
                        GameObject clicked = Clicked(rest);
                        if (clicked != null && EventSystem.current != null)
                        {
                            EventSystem.current.Click(clicked);
                        }
                        else
                        {
                            Console.WriteLine("Nothing to click: " + line);
                        }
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
                        Application.Quit();
                        break;
                    default:
                        Console.WriteLine("Unknown command: " + line);
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        EngineLoop.Quit();
    }

    // The active UI object a click lands on: the one of that name, or else the one whose text or picture (its sprite) shows it.
    public static GameObject Clicked(string name)
    {
        foreach (Transform candidate in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            bool shows = candidate.GetComponent<TMPro.TMP_Text>()?.text == name || candidate.GetComponent<UnityEngine.UI.Text>()?.text == name
                || candidate.GetComponent<UnityEngine.UI.Image>()?.sprite?.name == name;
            if ((candidate.name == name || shows) && candidate.GetComponentInParent<IEventSystemHandler>() != null)
            {
                return candidate.gameObject;
            }
        }
        return null;
    }

    // The text shown on the named object, printed on one line after the label when it changes.
    private static void ShownText(string name, string label, ref string last)
    {
        GameObject shown = GameObject.Find(name);
        string text = shown != null ? shown.GetComponent<TMPro.TMP_Text>().text : null;
        if (!string.IsNullOrEmpty(text) && text != last)
        {
            last = text;
            Console.WriteLine(label + text.Replace("\n", " "));
        }
    }

    // An object that lives in a scene: its events are watched once it exists, and again for each new one.
    private static void Hook<T>(ref T watched, Action<T> watch) where T : UnityEngine.Object
    {
        T current = UnityEngine.Object.FindObjectOfType<T>();
        if (current != null && current != watched)
        {
            watched = current;
            watch(current);
        }
    }

    private static void Watch()
    {
        GameInitializer.OnInitStateChanged += state => Console.WriteLine("Init state: " + state);
        Scenes.TankList.OnTankAdded += tank => Console.WriteLine("Tank joined: " + tank.Player + ", colour " + tank.ColorKey);
        Tanknarok.Localization.Localize.OnLanguageChanged += () => Console.WriteLine("Language: " + Tanknarok.Localization.Localize.currentLanguage);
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
            // The connection text InitBoltUI sets, and the experience a match earned, as ExperienceUI shows it.
            ShownText("Network Info Text", "Network text: ", ref networkText);
            ShownText("Experience Text", "Experience: ", ref experienceText);
            // The game manager lives in a scene: its loop-state event is watched once it exists.
            Hook(ref gameManager, manager => manager.OnGameLoopStateChanged += state => Console.WriteLine("Game loop state: " + state));
            // A level's crossing, whose warning sign shows while a vehicle crosses.
            Hook(ref crossing, current =>
            {
                current.OnClose += () => Console.WriteLine("Level crossing closed: the warning sign shows");
                current.OnOpen += () => Console.WriteLine("Level crossing open");
            });
            Hook(ref chat, current => current.OnNewMessage += (player, message, network) => Console.WriteLine("Chat message of " + player + ": " + message));
            // The icon ControlUIIconChanger sets.
            GameObject icon = GameObject.Find("Control Icon");
            Sprite sprite = icon != null ? icon.GetComponent<UnityEngine.UI.Image>().sprite : null;
            if (sprite != null && sprite != controlIcon)
            {
                controlIcon = sprite;
                Console.WriteLine("Control icon: " + sprite.name);
            }
            // The camera style (the debug hotkey panel's camera buttons choose it): the camera rig's event is watched once it exists.
            Hook(ref cameraStrategies, current => current.OnTargetStyleChanged += style => Console.WriteLine("Camera style: " + style));
            // The players muted in the chat (the kick and mute menu's Mute buttons).
            string muted = ChatMuting.script == null ? "" : string.Join(", ", Scenes.TankList.Variable.Where(tank => ChatMuting.script.IsPlayerMuted(tank.Nickname)).Select(tank => tank.Player));
            if (muted != mutedPlayers)
            {
                mutedPlayers = muted;
                Console.WriteLine("Muted: " + (muted == "" ? "nobody" : muted));
            }
            // The splat map's last paint, which draws nothing here: the brush's place on the map and its tint, as DrawToTexture set them on its draw material.
            Material brush = (Material)typeof(DrawToTexture).GetField("drawMaterialStatic", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Dictionary<int, object> brushValues = brush == null ? null : (Dictionary<int, object>)typeof(Material).GetField("values", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(brush);
            string paint = brushValues != null && brushValues.TryGetValue(Shader.PropertyToID("_BrushPos"), out object place)
                ? "at " + place + ", tint " + brushValues[Shader.PropertyToID("_BrushTint")] : splatPaint;
            if (paint != splatPaint)
            {
                splatPaint = paint;
                Console.WriteLine("Splat map painted " + paint);
            }
            // The level editor's screen: its open panels, the cameras on, the objects placed (spawn points aside) and the fields shown.
            LevelEditorUI editor = UnityEngine.Object.FindObjectOfType<LevelEditorUI>();
            string view = editor == null ? null : string.Join(", ", editor.transform.Cast<Transform>().Where(panel => panel.gameObject.activeSelf).Select(panel => panel.name))
                + "; cameras: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Camera>().Select(camera => camera.name))
                + "; placed: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<LevelEntity>().Where(entity => entity.Type != ObjectType.SPAWNPOINT).Select(entity => entity.ObjectID + " at " + entity.transform.position))
                + "; fields: " + string.Join(", ", editor.GetComponentsInChildren<UnityEngine.UI.InputField>().Select(field => (field.transform.parent.Find("Label")?.GetComponent<UnityEngine.UI.Text>().text ?? field.name) + " " + field.text));
            if (view != editorView)
            {
                editorView = view;
                Console.WriteLine("Level editor: " + view);
            }
            // The error box ErrorBoxUI shows.
            ErrorBoxUI errorBox = UnityEngine.Object.FindObjectOfType<ErrorBoxUI>();
            Transform box = errorBox != null ? errorBox.transform.Find("Box") : null;
            if ((box != null && box.gameObject.activeSelf) != errorShown)
            {
                errorShown = !errorShown;
                Console.WriteLine(errorShown ? "Error box: " + box.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text + " - "
                    + box.transform.Find("Message").GetComponent<TMPro.TMP_Text>().text : "Error box hidden");
            }
        };
    }
}
