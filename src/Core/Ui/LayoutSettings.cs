using PocketCompendium.Core.Settings;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace PocketCompendium.Core.Ui;

// The "Layout" page: the key that opens the settings, and what applies to every panel at once.
public sealed class LayoutSettings
{
    private readonly ChoiceSetting<Key> _settingsKey;

    public LayoutSettings()
    {
        Page = new SettingsPage("Layout", "Layout");
        // Only these four keys are offered, and F8 is the default.
        _settingsKey = Page.Choice("SettingsKey", Key.F8, "Settings key", "Opens and closes this window.",
            (Key.F7, "F7"), (Key.F8, "F8"), (Key.F9, "F9"), (Key.F10, "F10"));
        var lockAll = Page.Toggle("LockAll", false, "Lock all panels",
            "Panels stay where they are: no dragging and no resizing.");
        // The lambda reads the toggle each time it is called, so a change takes effect without
        // reassigning it. A later LayoutSettings replaces this hook.
        PanelHost.LockAll = () => lockAll.Value;
        Page.Action("Reset panels", "Reset", "Puts every panel back in its first place, size and scale, unlocked.",
            PanelHost.ResetAll);
    }

    public SettingsPage Page { get; }

    /// <summary>
    /// Null when no keyboard is present.
    /// </summary>
    public KeyControl? SettingsKeyControl => Keyboard.current?[_settingsKey.Value];
}
