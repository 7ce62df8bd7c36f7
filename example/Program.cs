// The host's part: what MelonLoader and the game would do. It builds a small world in the game's stand-in,
// loads the mod through the stand-in loader, runs frames with the mouse and keyboard, and prints each text
// the overlay shows with where it is on screen. It holds no logic of the mod and checks nothing.
using Example;
using Il2Cpp;
using MelonLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using Mouse = UnityEngine.InputSystem.Mouse;

// "host PORT" hosts the world at 127.0.0.1:PORT for a player who joins; "join PORT" joins it. Each run
// has a game folder of its own.
var mode = args.Length == 2 ? args[0] : "alone";
var game = Path.Combine(Path.GetTempPath(), "PocketCompendiumExample", mode);
Directory.CreateDirectory(game);
Environment.CurrentDirectory = game;
if (mode != "alone")
{
    Online(mode, int.Parse(args[1]));
    return;
}

Host.Start();
Host.Mill();
var lich = Host.Lich();
// Half a second of frames: the tracker has made its first passes.
Host.Frames(40);
Show("In the world: the boss list of the Old Mill, and an arrow at the edge to the Owl, up off screen");

UIMap.singleton.panel.SetActive(true);
Host.Frames(2);
Show("The map open: a pin on each monster of the Old Mill, the Wolf's with its respawn time");
UIMap.singleton.panel.SetActive(false);

Host.Open(lich);
// The skills window opens as it was left in the last run.
if (!Host.Texts().Any(t => t.VisibleText == "SKILLS")) Step("Skills");
Show("The journal on the Lich, not killed yet: its full page, drops and skills");
Hover("Frost Nova", Host.Text("Frost Nova").rectTransform);
Step("Skills");
Show("The Skills button closes the skills window");

Player.localPlayer.inventory.Add(new ItemSlot { item = ZoneInfo.zones[1].fatecharm });
Player.localPlayer.target = lich;
Host.Frames(2);
Console.WriteLine("\n== Targeting the Lich with the Crypt Charm in the main inventory");
Hover("the charm beside the Lich's level", (RectTransform)UITarget.singleton.panel.transform.Find("PC_Fatecharm"));

// The player hits the Lich, which answers with its Frost Nova.
Player.localPlayer.lastCombatTime = Il2CppMirror.NetworkTime.localTime;
lich.target = Player.localPlayer;
Host.Cast(lich, 1);
Host.Frames(15);
Show("The fight: the boss skills panel, top right, with the Frost Nova winding up");
Host.Frames(60);
Show("A second later");

Host.Press(Key.F8);
Show("F8 opens the settings window");

Step("About");
Show("The About page");

Step("Layout");
// The row's switch sits 185 units in from the page's edge, 165 right of where its label starts.
Step("Lock all panels", 182f);
Show("Layout, after a click on the lock switch");

Step("Done");
Show("Done closes the window");
Console.WriteLine($"\nSaved in {Path.Combine(game, "UserData", "MelonPreferences.cfg")}:");
Console.WriteLine(File.ReadAllText(Path.Combine("UserData", "MelonPreferences.cfg")));

Loader.Quit();

// Hosting: the world runs in real time until a player has joined and left, two minutes at most. Joining:
// the player stays ten seconds, then leaves.
static void Online(string mode, int port)
{
    Host.Start();
    Host.Mill();
    Host.Lich();
    if (mode == "host")
    {
        // The saved game mode says the world is hosted for others, not played alone.
        PlayerPrefs.SetInt("gameMode", 1);
        Il2CppMirror.Link.Listen(port);
    }
    else
    {
        Host.Join("127.0.0.1:" + port);
        Il2CppMirror.Link.Connect(port);
    }
    Console.WriteLine(mode == "host" ? $"Hosting at 127.0.0.1:{port}" : $"Joined 127.0.0.1:{port}");
    var joined = false;
    for (var frame = 0; frame < 60 * 120 && (mode == "host" || frame < 60 * 10); frame++)
    {
        Host.Frames(1);
        Thread.Sleep(15);
        if (frame == 60 * 3) Show(mode == "host" ? "The host's view" : "The joined player's view, with the host's times");
        if (Player.onlinePlayers.Count > 1) joined = true;
        else if (joined) break;
    }
    Il2CppMirror.Link.Close();
    if (mode == "join")
    {
        Host.Frames(40);
        Show("Gone from the host's world: the player's own estimates again");
    }
    Loader.Quit();
}

static void Hover(string what, RectTransform rect)
{
    var corners = new Vector3[4];
    rect.GetWorldCorners(corners);
    Mouse.current.position.Set(((Vector2)corners[0] + (Vector2)corners[2]) / 2f);
    Host.Frames(2);
    Console.WriteLine($"> hover {what}\n   tooltip: {UIShowToolTip.shown?.Replace("\n", " / ")}");
}

static void Step(string text, float right = 0f)
{
    Console.WriteLine($"> click \"{text}\"{(right > 0 ? $" +{right}" : "")}");
    Host.Click(text, right);
}

static void Show(string title)
{
    Console.WriteLine($"\n== {title} (frame {Time.frameCount})");
    var shown = Host.Texts().Select(t =>
    {
        var (low, high) = Host.Corners(t);
        // Screen y grows upward; lines are listed from the top of the screen down.
        return (X: low.x, Y: Screen.height - high.y, t.VisibleText);
    }).OrderBy(t => Math.Round(t.Y)).ThenBy(t => t.X).ToList();
    if (shown.Count == 0) Console.WriteLine("   (the overlay shows nothing)");
    foreach (var (x, y, text) in shown)
        Console.WriteLine($"   {x,6:F0},{y,5:F0}  {text.Replace("\n", " / ")}");
}
