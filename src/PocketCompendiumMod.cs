using System.Reflection;
using MelonLoader;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Feedback;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BestiaryPages;
using PocketCompendium.Features.BossList;
using PocketCompendium.Features.BossSkills;
using PocketCompendium.Features.Fatecharms;
using PocketCompendium.Features.MapPins;
using PocketCompendium.Features.Sharing;
using PocketCompendium.Features.WorldMarkers;

[assembly: MelonInfo(typeof(PocketCompendium.PocketCompendiumMod), "Pocket Compendium",
    PocketCompendium.PocketCompendiumMod.Version, "VelneTix")]

namespace PocketCompendium;

// The start: MelonLoader creates this once, and it creates the rest and drives it each frame.
public sealed class PocketCompendiumMod : MelonMod
{
    public const string Version = "1.0.0";

    private readonly List<Feature> _features = new()
    {
        new BossListFeature(), new BossSkillsFeature(), new BestiaryPagesFeature(), new FatecharmsFeature(),
        new MapPinsFeature(), new WorldMarkersFeature(), new SharingFeature(),
    };
    private SettingsWindow _settings = null!;

    /// <summary>The commit the assembly was built from, which the build puts after the version's "+".</summary>
    private static string Build
    {
        get
        {
            var version = typeof(PocketCompendiumMod).Assembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
            var plus = version.IndexOf('+');
            return plus < 0 ? "unknown" : version[(plus + 1)..];
        }
    }

    public override void OnInitializeMelon()
    {
        Overlay.Create();
        new Watchlist();
        new Tracker();
        var layout = new LayoutSettings();
        _settings = new SettingsWindow(_features, layout, new AboutPage(Version, Build, _features));
        UpdateCheck.Start(Version);
    }

    public override void OnUpdate()
    {
        // First, so the window's claim on a press is seen by everything after it.
        _settings.Update();
        Tracker.Current.Update(_features.Any(feature => feature.Running && feature.UsesTracker));
        foreach (var feature in _features)
            feature.Tick();
    }

    public override void OnSceneWasUnloaded(int buildIndex, string sceneName)
    {
        foreach (var feature in _features)
            feature.SceneUnloaded(sceneName);
    }

    public override void OnDeinitializeMelon()
    {
        // Saves whatever the tracker still has pending.
        Tracker.Current.EndSession();
        _settings.Destroy();
        Overlay.Dispose();
        Shapes.Dispose();
        Theme.Dispose();
    }
}
