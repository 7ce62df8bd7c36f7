/*
 * Builds the boss list's settings page in the constructor, adding each control under its section
 * header in the order it appears, and keeps the returned settings as read-only properties.
 * BossListFeature reads Panel each frame for width and maximum height. Fill copies the filter and
 * sort choices into a ListFilter on demand, so the filter holds whatever the settings say at the
 * moment of the call.
 */
using System.Collections.Generic;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Settings;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BossList.Model;
using UnityEngine;

namespace PocketCompendium.Features.BossList;

/// <summary>
/// The boss list's settings: how it looks, which monsters it shows, their order, and the panel's place and size.
/// </summary>
public sealed class BossListSettings
{
    public BossListSettings(SettingsPage page)
    {
        page.Section("Look");
        Style = page.Choice("Style", ListStyle.List, "Style", "Compact shows only portraits and times. Its header appears when you hover over it.",
            (ListStyle.List, "List"), (ListStyle.Compact, "Compact"));
        Direction = page.Toggle("Direction", true, "Direction", "Shows the distance and direction to monsters in your zone, or to where they spawn.", true);

        page.Section("Show");
        // Colors are passed as functions, so GameAccess.TierColor is called when a chip asks for
        // its color rather than while the page is built.
        Tiers = page.Chips("Tiers", null,
            ("Bosses", true, "Bosses", () => GameAccess.TierColor(Tier.Boss)),
            ("Elites", true, "Elites", () => GameAccess.TierColor(Tier.Elite)),
            ("Fabled", true, "Fabled", () => GameAccess.TierColor(Tier.Fabled)));
        Levels = page.Choice("Levels", LevelFilter.All, "Levels", "Not trivial hides monsters the game shows in grey. Near my level hides monsters more than 10 levels above or below you.",
            (LevelFilter.All, "All"), (LevelFilter.NotTrivial, "Not trivial"), (LevelFilter.NearMine, "Near my level"),
            (LevelFilter.Custom, "Custom"));
        // The lambda reads Levels, which is assigned on the line above, and ties this range to
        // Levels being Custom.
        CustomLevels = page.Range("Custom", 1, 60, 1, 100, "Custom levels", "The level range shown when Levels is set to Custom.",
            () => Levels.Value == LevelFilter.Custom);
        Zones = page.Choice("Zones", ZoneFilter.ThisZone, "Zones", "This zone shows the zone you're in. All zones shows every zone.", (ZoneFilter.ThisZone, "This zone"), (ZoneFilter.AllZones, "All zones"));
        Undiscovered = page.Choice("Undiscovered", UndiscoveredFilter.Silhouette, "Undiscovered", "How to show monsters you haven't discovered yet.",
            (UndiscoveredFilter.Silhouette, "Silhouette"), (UndiscoveredFilter.Show, "Show"), (UndiscoveredFilter.Hide, "Hide"));
        page.Note("Watched monsters are always shown, whatever these filters say. Click a row in the list to watch a monster.");

        page.Section("Order");
        Sort = page.Choice("Sort", SortOrder.State, "Sort by", "State lists monsters that are up first, then the soonest to spawn. Distance lists the nearest first, Level the lowest.",
            (SortOrder.State, "State"), (SortOrder.Distance, "Distance"), (SortOrder.Level, "Level"));

        // BossListFeature compares this panel's Width and MaxHeight with the last values it drew,
        // and rebuilds the panel when either one changes.
        Panel = new PanelHost(page, "Panel", PanelResize.Reflow, new Vector2(-810, 235), new Vector2(304, 520),
            new Vector2(240, 120), new Vector2(520, 1000));
    }

    public ChoiceSetting<ListStyle> Style { get; }
    public ChipsSetting Tiers { get; }
    public ChoiceSetting<LevelFilter> Levels { get; }
    public RangeSetting CustomLevels { get; }
    public ChoiceSetting<ZoneFilter> Zones { get; }
    public ChoiceSetting<UndiscoveredFilter> Undiscovered { get; }
    public ChoiceSetting<SortOrder> Sort { get; }
    public ToggleSetting Direction { get; }
    public PanelHost Panel { get; }

    /// <summary>
    /// Writes into the given filter instead of returning a new one, reading each setting's current
    /// value at the time of the call.
    /// </summary>
    public void Fill(ListFilter filter)
    {
        // Chips are read by position, in the order the constructor declares them: 0 Bosses, 1
        // Elites, 2 Fabled. Adding or reordering a chip there shifts these indexes.
        filter.Bosses = Tiers.Chips[0].Setting.Value;
        filter.Elites = Tiers.Chips[1].Setting.Value;
        filter.Fabled = Tiers.Chips[2].Setting.Value;
        filter.Levels = Levels.Value;
        // From and To are copied whatever Levels holds, not only when it is Custom.
        filter.From = CustomLevels.From;
        filter.To = CustomLevels.To;
        filter.Zones = Zones.Value;
        filter.Undiscovered = Undiscovered.Value;
        filter.Sort = Sort.Value;
    }
}
