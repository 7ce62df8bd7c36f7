using Example;
using MelonLoader;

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

    public void Dispose()
    {
        Loader.Quit();
        // Harmony's patches last as long as the process, which here outlives each game's.
        PocketCompendium.Core.Patching.Harmony.UnpatchAll(PocketCompendium.Core.Patching.Harmony.Id);
        Environment.CurrentDirectory = _home;
        Directory.Delete(Folder, true);
    }
}
