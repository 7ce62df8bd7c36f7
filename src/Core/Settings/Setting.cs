/*
 * Holds what every option row shares: its page, label and help text. Each subclass reads and
 * writes its value in preference entries, calls Page.NotifyChanged only when a value actually
 * changes, and restores its own default in Reset.
 */
using MelonLoader;

namespace PocketCompendium.Core.Settings;

// One option: on/off, the chips, the range pickers, or a choice. Each row
// draws itself from this.
public abstract class Setting : SettingRow
{
    /// <summary>
    /// Restores the default through the same path as a normal write, so the page is notified only
    /// if something changed.
    /// </summary>
    public abstract void Reset();

    protected Setting(SettingsPage page, string label, string help)
    {
        Page = page;
        Label = label;
        Help = help;
    }

    public SettingsPage Page { get; }
    public string Label { get; }
    public string Help { get; }
}

public sealed class ToggleSetting : Setting
{
    private readonly MelonPreferences_Entry<bool> _entry;
    private readonly bool _default;

    internal ToggleSetting(
        SettingsPage page,
        MelonPreferences_Entry<bool> entry,
        string label,
        string help,
        bool defaultValue
    )
        : base(page, label, help)
    {
        _entry = entry;
        _default = defaultValue;
    }

    public bool Value
    {
        get => _entry.Value;
        set
        {
            // An unchanged value writes nothing and raises no notification.
            if (_entry.Value == value)
                return;
            _entry.Value = value;
            Page.NotifyChanged();
        }
    }

    public override void Reset() => Value = _default;
}
