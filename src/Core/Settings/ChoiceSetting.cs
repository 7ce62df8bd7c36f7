/*
 * Binds an enum choice to a string preference entry and to an ordered list of labelled options.
 * Value parses the stored text and falls back to the default, SelectedIndex maps that value to a
 * position in the options, and writes go through Value, which stores the enum name and notifies
 * the page only on a change.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;

namespace PocketCompendium.Core.Settings;

public sealed class ChoiceSetting<T> : Setting, IChoiceSetting
    where T : struct, Enum
{
    private readonly MelonPreferences_Entry<string> _entry;
    private readonly (T Value, string Label)[] _options;
    private readonly T _default;

    internal ChoiceSetting(
        SettingsPage page,
        MelonPreferences_Entry<string> entry,
        string label,
        string help,
        (T Value, string Label)[] options,
        T defaultValue
    )
        : base(page, label, help)
    {
        _entry = entry;
        _options = options;
        _default = defaultValue;
    }

    public T Value
    {
        get
        {
            // A file a future version left behind shows the default, not an
            // error.
            if (!Enum.TryParse<T>(_entry.Value, out var value) || !Enum.IsDefined(value))
                return _default;
            return value;
        }
        set
        {
            // Compared with the effective Value, so an unchanged choice writes nothing and raises
            // no notification.
            if (EqualityComparer<T>.Default.Equals(Value, value))
                return;
            _entry.Value = value.ToString();
            Page.NotifyChanged();
        }
    }

    public int OptionCount => _options.Length;

    public string OptionLabel(int index) => _options[index].Label;

    public int SelectedIndex
    {
        get
        {
            var value = Value;
            for (var i = 0; i < _options.Length; i++)
                if (EqualityComparer<T>.Default.Equals(_options[i].Value, value))
                    return i;
            // A value missing from the options selects the first one.
            return 0;
        }
        // The index must lie within 0 to OptionCount - 1.
        set => Value = _options[value].Value;
    }

    public override void Reset() => Value = _default;
}
