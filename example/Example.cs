/*
 * The start: does the part of the Unity engine and of the game's scene, which are not here.
 * It builds the scene from an empty world with every public field of Game set, runs frames of game time
 * and reads what the player does from standard input, one command a line:
 *
 *     dotnet run --project example -- DATA_FOLDER
 *
 * play, level N, tutorial, infinite, real, touch, bounce, connect, escape, wait S
 */

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Example
{
    /// <summary>
    /// Set once by the constructor; Command and Show read its panels, toggles and buttons to decide
    /// what is on screen and what the player may do.
    /// </summary>
    public Game game;
    /// <summary>
    /// The play item on the score panel, which Game is never given; Command accepts play when
    /// either this or the menu's starting button is active in the hierarchy.
    /// </summary>
    private GameObject backButton;
    /// <summary>
    /// What the panels hold, in the order shown.
    /// </summary>
    private List<GameObject> items = new List<GameObject>();

    public static void Main(string[] args)
    {
        // With no argument the data goes to .rhythm-ball under the user's profile folder.
        var example = new Example(args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rhythm-ball"));
        Console.WriteLine(example.Show());
        string line;
        // isPlaying is tested before reading, so once Application.Quit has cleared it no further
        // line is read; end of input also stops the loop.
        while (Application.isPlaying && (line = Console.ReadLine()) != null)
        {
            var said = example.Command(line);
            if (said != null)
            {
                Console.WriteLine(said);
            }
            Console.WriteLine(example.Show());
        }
    }

    /// <summary>
    /// Builds the scene, its data kept in dataFolder, and runs its first frame.
    /// </summary>
    public Example(string dataFolder)
    {
        // Must run before any PlayerPrefs call, since their file is kept under persistentDataPath;
        // CreateDirectory also succeeds when the folder already exists.
        Application.persistentDataPath = Directory.CreateDirectory(dataFolder).FullName;
        // Must come before any new GameObject, because LoadScene clears the world and would drop
        // objects made earlier.
        Engine.LoadScene();
        new GameObject("SaveFile").AddComponent<SaveFile>();
        // The ball reads the touches before the game checks them
        var ball = new GameObject("ball");
        ball.AddComponent<Ball>();
        ball.AddComponent<Rigidbody>();
        this.game = new GameObject("Game").AddComponent<Game>();
        this.game.ball = ball;
        this.game.ballMesh = ball.AddComponent<MeshRenderer>();
        this.game.mat = new Material();
        // Kept out of the world, so this template never updates and FindObjectsOfType never sees
        // it; only its instantiated copies count as notes in Show.
        var note = Engine.Prefab("Note");
        note.AddComponent<MeshRenderer>();
        this.game.notePrefab = note.AddComponent<Note>();
        // Set on the template so every instantiated note copies it.
        this.game.notePrefab.direction = new Vector3(0, 0, -1);
        this.game.menuClip = new AudioClip { name = "Menu" };
        this.game.clips = new[] { "Butterfly", "KUNG FU FIGHTING", "Spaceman", "dragyoudown" }.Select(s => new AudioClip { name = s }).ToArray();
        this.game.audioSource = new GameObject("Audio").AddComponent<AudioSource>();

        var menu = this.game.stateMenu = new GameObject("menu");
        this.game.toggleTutorial = this.Item(menu, "tutorial").AddComponent<Toggle>();
        this.game.toggleInfinite = this.Item(menu, "infinite").AddComponent<Toggle>();
        this.game.toggleReal = this.Item(menu, "real").AddComponent<Toggle>();
        this.game.startingButton = this.Item(menu, "play");

        var choose = this.game.stateChoose = new GameObject("choose");
        this.Item(choose, "level 1");
        // Starts empty, and Show leaves out empty texts, so a score line shows only once Game
        // writes into it.
        this.game.score1 = this.Label(choose, "");
        this.Item(choose, "level 2");
        this.game.score2 = this.Label(choose, "");
        this.Item(choose, "level 3");
        this.game.score3 = this.Label(choose, "");
        this.Item(choose, "level 4");
        this.game.score4 = this.Label(choose, "");

        var play = this.game.statePlay = new GameObject("play");
        this.game.textCombo = this.Label(play, "");
        this.game.win = this.Item(play, "win");
        this.game.win.AddComponent<AutoUnactive>();
        this.game.lose = this.Item(play, "lose");
        this.game.lose.AddComponent<AutoUnactive>();
        this.game.alarms = new[]
        {
            new Game.AlarmText { textToShow = this.Label(play, "Get ready").gameObject, alarm = 1 },
            new Game.AlarmText { textToShow = this.Label(play, "Move in rhythm").gameObject, alarm = 6 }
        };

        this.game.statePlayBar = new GameObject("bar");
        this.game.textScoring = this.Label(this.game.statePlayBar, "Score: 0");
        this.game.stateScore = new GameObject("score");
        this.game.textScore = this.Label(this.game.stateScore, "Score: 0");
        // The score panel gets its own play item so Command can start again from the score screen.
        this.backButton = this.Item(this.game.stateScore, "play");
        // Components added above have already had Awake and OnEnable; this frame runs their Start
        // and then their first Update.
        Engine.Frame();
    }

    /// <summary>
    /// Parents a new object under panel and records it; an object created or reparented elsewhere
    /// is not listed by Show.
    /// </summary>
    private GameObject Item(GameObject panel, string name)
    {
        var item = new GameObject(name);
        item.transform.SetParent(panel.transform);
        this.items.Add(item);
        return item;
    }

    /// <summary>
    /// An item named text with a Text on it; Describe shows the text, not the name.
    /// </summary>
    private Text Label(GameObject panel, string text)
    {
        var label = this.Item(panel, "text").AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Does what the player says, then runs a frame. Returns why nothing was done, or null.
    /// </summary>
    public string Command(string line)
    {
        // Only the first space splits: "level 2" gives level and 2, and the argument keeps any
        // later spaces; an empty line gives one empty word, which reaches default.
        var words = line.Trim().Split(' ', 2);
        var argument = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "play":
                if (!this.game.startingButton.activeInHierarchy && !this.backButton.activeInHierarchy)
                {
                    return "no play button on screen";
                }
                this.game.OnClickStartAll();
                break;
            case "level":
                if (!this.game.stateChoose.activeInHierarchy)
                {
                    return "no level on screen";
                }
                // Four level items exist on the choose panel, so "level 5" or "level x" is refused
                // with this message.
                if (!int.TryParse(argument, out var level) || level < 1 || level > 4)
                {
                    return "no level " + argument + ": levels are 1 to 4";
                }
                this.game.OnClickStart(level);
                break;
            case "tutorial":
                return this.Click(this.game.toggleTutorial, this.game.OnClickTutoMode);
            case "infinite":
                return this.Click(this.game.toggleInfinite, this.game.OnClickTutoInfinite);
            case "real":
                return this.Click(this.game.toggleReal, this.game.OnClickRealMode);
            case "touch":
                // Holds for the single frame below, then is reset to 0.
                Input.touchCount = 1;
                break;
            case "bounce":
                Singleton<WRLDSBallPlugin>.Instance.Bounce(1, 2.5f);
                break;
            case "connect":
                Singleton<WRLDSBallPlugin>.Instance.ChangeConnectionState(2, "Disconnected");
                break;
            case "escape":
                Input.keysHeld.Add(KeyCode.Escape);
                break;
            case "wait":
                // Invariant culture makes "0.5" parse with a dot whatever the machine's locale.
                if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                {
                    return "wait takes seconds";
                }
                // The wait becomes whole frames: 1 second gives 60, 0.01 gives 0.6 and rounds to
                // 1, 0.005 gives 0.3 and rounds to 0, and a negative value runs none.
                for (var i = 0; i < Math.Round(seconds / Engine.Step); i++)
                {
                    Engine.Frame();
                }
                // Returns without the shared frame below, so input is not cleared here.
                return null;
            default:
                return "unknown command: " + line;
        }
        // The one frame that sees the touch or key set above; clearing afterwards makes that input
        // last exactly this frame.
        Engine.Frame();
        Input.touchCount = 0;
        Input.keysHeld.Clear();
        return null;
    }

    /// <summary>
    /// Flips isOn before the handler runs so it reads the new value, then runs one frame; a toggle
    /// on an inactive panel is refused.
    /// </summary>
    private string Click(Toggle toggle, Action onClick)
    {
        if (!toggle.gameObject.activeInHierarchy)
        {
            return "no " + toggle.gameObject.name + " toggle on screen";
        }
        toggle.isOn = !toggle.isOn;
        onClick();
        Engine.Frame();
        return null;
    }

    /// <summary>
    /// What the screen shows: a line for each panel on it, then the clip that plays.
    /// </summary>
    public string Show()
    {
        var lines = new List<string>();
        // Panels have no parent, so activeSelf here equals being shown.
        foreach (var panel in new[] { this.game.stateMenu, this.game.stateChoose, this.game.statePlay, this.game.statePlayBar, this.game.stateScore }.Where(p => p.activeSelf))
        {
            // Blank labels give empty strings and are dropped, so a panel whose items are all
            // hidden or blank prints just its name.
            var shown = this.items.Where(i => i.transform.parent == panel.transform && i.activeSelf).Select(Describe).Where(d => d != string.Empty);
            lines.Add(panel.name + ": " + string.Join(", ", shown));
        }
        if (this.game.statePlay.activeSelf)
        {
            var notes = GameObject.FindObjectsOfType<Note>();
            // Counts notes whose _Color blue channel is exactly 1; a note never given that colour
            // reads 0 from the material and is not counted.
            var white = notes.Count(n => n.GetComponent<Renderer>().material.GetColor("_Color").b == 1);
            lines.Add("ball " + (this.game.ballMesh.enabled ? "shown" : "hidden") + ", notes on their way: " + notes.Length + " (" + white + " white)");
        }
        // The clip stays reported until the game stops the source.
        lines.Add("clip: " + (this.game.audioSource.isPlaying ? this.game.audioSource.clip.name : "none"));
        return string.Join(Environment.NewLine, lines);
    }

    private static string Describe(GameObject item)
    {
        var text = item.GetComponent<Text>();
        var toggle = item.GetComponent<Toggle>();
        // A Text wins over a Toggle; a toggle that is off named tutorial reads "[ ] tutorial", and
        // any other item shows its name.
        return text != null ? text.text : toggle != null ? (toggle.isOn ? "[x] " : "[ ] ") + item.name : item.name;
    }
}
