using System;
using System.Collections.Generic;
using UnityEngine;

namespace PocketCompendium.Core.Settings;

// One chip: a toggle with its own label and the colour of its dot.
public readonly struct Chip
{
    /// <summary>
    /// Dot is a function, so the colour is asked for each time rather than fixed when the chip is
    /// made.
    /// </summary>
    public Chip(ToggleSetting setting, string label, Func<Color> dot)
    {
        Setting = setting;
        Label = label;
        Dot = dot;
    }

    public ToggleSetting Setting { get; }

    public string Label { get; }

    public Func<Color> Dot { get; }
}

// One row of on/off chips, bound to toggles.
public sealed class ChipsSetting : Setting
{
    internal ChipsSetting(SettingsPage page, string label, string help, Chip[] chips)
        : base(page, label, help)
    {
        Chips = chips;
    }

    public IReadOnlyList<Chip> Chips { get; }

    /// <summary>
    /// Each chip's toggle resets and notifies on its own, so one Reset can raise several
    /// NotifyChanged calls.
    /// </summary>
    public override void Reset()
    {
        foreach (var chip in Chips)
            chip.Setting.Reset();
    }
}
