/*
 * Keeps a from-to range of two integer preference entries, with both ends read inside Min..Max.
 * The setters clamp each end against the other, so From stays at or below To, and every actual
 * write notifies the page.
 */
using System;
using MelonLoader;

namespace PocketCompendium.Core.Settings;

public sealed class RangeSetting : Setting
{
    private readonly MelonPreferences_Entry<int> _from;
    private readonly MelonPreferences_Entry<int> _to;
    private readonly int _defaultFrom;
    private readonly int _defaultTo;

    internal RangeSetting(
        SettingsPage page,
        MelonPreferences_Entry<int> from,
        MelonPreferences_Entry<int> to,
        string label,
        string help,
        int defaultFrom,
        int defaultTo,
        int min,
        int max,
        Func<bool> enabled
    )
        : base(page, label, help)
    {
        _from = from;
        _to = to;
        _defaultFrom = defaultFrom;
        _defaultTo = defaultTo;
        Min = min;
        Max = max;
        Enabled = enabled;
    }

    public int Min { get; }
    public int Max { get; }
    public Func<bool> Enabled { get; }

    public int From
    {
        get => Math.Clamp(_from.Value, Min, Max);
        // Clamped to Min..To: with Min 1, Max 60 and To 20, setting 30 stores 20.
        set => Set(_from, Math.Clamp(value, Min, To));
    }

    public int To
    {
        get => Math.Clamp(_to.Value, Min, Max);
        // Clamped to From..Max, so To never drops below From.
        set => Set(_to, Math.Clamp(value, From, Max));
    }

    /// <summary>
    /// Writes the defaults as given, without clamping, and can notify twice, once for each end.
    /// </summary>
    public override void Reset()
    {
        Set(_from, _defaultFrom);
        Set(_to, _defaultTo);
    }

    private void Set(MelonPreferences_Entry<int> entry, int value)
    {
        if (entry.Value == value)
            return;
        entry.Value = value;
        Page.NotifyChanged();
    }
}
