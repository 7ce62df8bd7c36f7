using PocketCompendium.Core.Settings;
using UnityEngine;

namespace PocketCompendium.Core.Features;

/// <summary>
/// One part of the mod the player can switch on and off, with its own settings page. The start runs
/// its hooks each frame; what a hook throws stops this feature alone.
/// </summary>
public abstract class Feature
{
    protected Feature(string id, string title, string summary)
    {
        Title = title;
        Summary = summary;
        Settings = new SettingsPage(id, title);
        // The switch sits in the page's header, not among its rows.
        Switch = Settings.Toggle("Enabled", true, "On", shown: false);
    }

    public string Title { get; }
    public string Summary { get; }
    public SettingsPage Settings { get; }
    public ToggleSetting Switch { get; }
    public virtual Sprite? Icon => null;

    /// <summary>Whether the respawn tracker must run while this feature does.</summary>
    public virtual bool UsesTracker => false;

    public bool Running { get; private set; }
    public bool Failed { get; private set; }
    public Exception? Failure { get; private set; }

    /// <summary>Stops the feature for the rest of the session, keeping the error for the problem report.</summary>
    public void Fail(Exception error)
    {
        if (Failed) return;
        Failed = true;
        Failure = error;
        Log.Error($"{Title} stopped after an error: {error}");
        if (!Running) return;
        Running = false;
        try { Disable(); }
        catch (Exception cleanup) { Log.Warning($"{Title} could not clean up: {cleanup.Message}"); }
    }

    protected internal virtual void Enable() { }
    protected internal virtual void Disable() { }
    protected internal virtual void Update() { }
    protected internal virtual void OnSceneUnloaded(string sceneName) { }

    /// <summary>Follows the switch, then runs Update while running.</summary>
    internal void Tick()
    {
        if (Failed) return;
        if (Switch.Value != Running)
        {
            Running = Switch.Value;
            Guard(Running ? Enable : Disable);
        }
        if (Running) Guard(Update);
    }

    internal void SceneUnloaded(string sceneName)
    {
        if (Running) Guard(() => OnSceneUnloaded(sceneName));
    }

    private void Guard(Action hook)
    {
        try { hook(); }
        catch (Exception error) { Fail(error); }
    }
}
