using Example;
using MelonLoader;
using UnityEngine;
using static Example.Host;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PocketCompendium.Tests;

/// <summary>One game process in a folder of its own, started as the example's host starts it.</summary>
public abstract class ModRun : IDisposable
{
    private readonly string _home = Environment.CurrentDirectory;
    protected readonly string Folder = Directory.CreateTempSubdirectory("pc-test").FullName;

    /// <summary>Without the mod, the world alone, for a test that drives one part as the start would.</summary>
    protected ModRun(bool mod = true)
    {
        Environment.CurrentDirectory = Folder;
        Host.Start(mod);
    }

    protected static void Restart()
    {
        Loader.Quit();
        Host.Start();
    }

    // Texts and tooltips as read, with the non-breaking spaces that keep last words together as spaces.
    protected static IEnumerable<string> Shown() => Host.Texts().Select(t => t.VisibleText.Replace('\u00A0', ' '));

    protected static string Tooltip => Il2Cpp.UIShowToolTip.shown?.Replace('\u00A0', ' ');

    /// <summary>Clicks a text of the settings window, where the same text may show elsewhere too.</summary>
    protected static void ClickSetting(string text)
    {
        var label = Texts().First(t => t.VisibleText == text && t.transform.root.name == "PC_Windows");
        ClickAt((Corners(label).Low + Corners(label).High) / 2f);
    }

    // The feature's on/off switch, at the top of its settings page.
    protected static void ClickHeaderSwitch()
    {
        var corners = new Vector3[4];
        var top = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>().Where(i => i.name == "switch")
            .OrderByDescending(i => { i.rectTransform.GetWorldCorners(corners); return corners[1].y; }).First();
        top.rectTransform.GetWorldCorners(corners);
        ClickAt(((Vector2)corners[0] + (Vector2)corners[2]) / 2f);
    }

    public void Dispose()
    {
        Loader.Quit();
        // Harmony's patches last as long as the process, which here outlives each game's.
        PocketCompendium.Core.Patching.Harmony.UnpatchAll(PocketCompendium.Core.Patching.Harmony.Id);
        Environment.CurrentDirectory = _home;
        Directory.Delete(Folder, true);
    }
}
