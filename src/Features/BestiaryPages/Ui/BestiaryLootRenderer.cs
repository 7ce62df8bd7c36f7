using System.Collections.Generic;
using Il2Cpp;
using PocketCompendium.Features.BestiaryPages.Game;
using PocketCompendium.Features.BestiaryPages.Skills;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BestiaryPages.Ui;

/// <summary>
/// Binds a monster's drops to the page's loot slots, sizes the grid so that all of them fit, and
/// marks each with its chance, its Fatecharm and whether it was found.
/// </summary>
internal static class BestiaryLootRenderer
{
    private static readonly List<UIBestiaryLoot> Shown = new();
    // The game's own cell and column count, kept from before the first change.
    private static (Vector2 Cell, GridLayoutGroup.Constraint Constraint, int Count)? _gameLayout;

    /// <summary>The bound, active slots in display order.</summary>
    public static IEnumerable<UIBestiaryLoot> ShownSlots => Shown;

    public static void Render(UIBestiaryDetail detail, Monster monster)
    {
        var slots = BestiaryLootSlots.From(detail);
        var drops = monster.dropChances;
        var grid = slots[0].transform.parent.GetComponent<GridLayoutGroup>();
        var count = System.Math.Min(drops.Count, slots.Length);
        if (grid != null)
        {
            _gameLayout ??= (grid.cellSize, grid.constraint, grid.constraintCount);
            var area = ((RectTransform)grid.transform).rect;
            var layout = LootGridLayout.For(count, area.width, area.height, grid.spacing.x, grid.spacing.y);
            grid.cellSize = new Vector2(layout.Cell, layout.Cell);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = layout.Columns;
            count = System.Math.Min(count, layout.Capacity);
        }

        var player = Player.localPlayer;
        var charm = Fatecharm.ForZone(monster.idZone);
        var armed = Fatecharm.Carries(player, charm);
        Shown.Clear();
        for (var i = 0; i < slots.Length; i++)
        {
            var slot = slots[i];
            if (i >= count)
            {
                DropMarks.Clear(slot);
                slot.gameObject.SetActive(false);
                continue;
            }

            var drop = drops[i];
            var found = player != null && player.discoveredItems.Contains(drop.item.name);
            slot.gameObject.SetActive(true);
            slot.image.sprite = drop.item.image;
            // A drop not found yet keeps the game's black silhouette.
            slot.image.color = found ? Color.white : Color.black;
            slot.tooltip.text = drop.item.ToolTip();
            slot.tooltip.enabled = found || BestiaryPagesFeature.ShowUndiscoveredDrops;

            var chance = BestiaryPagesFeature.ShowDropChances ? SkillText.Percent(Fatecharm.Chance(drop, armed)) : null;
            DropMarks.Apply(slot, chance, Fatecharm.Raises(drop) && charm != null ? charm.image : null, armed, found);
            GamepadLootNavigation.EnsureSelectable(slot);
            Shown.Add(slot);
        }
    }

    /// <summary>Puts the game's grid back and takes the marks off every slot.</summary>
    public static void RestoreGameLayout(UIBestiaryDetail detail)
    {
        var slots = BestiaryLootSlots.From(detail);
        var grid = slots[0].transform.parent.GetComponent<GridLayoutGroup>();
        if (grid != null && _gameLayout is var (cell, constraint, columns))
        {
            grid.cellSize = cell;
            grid.constraint = constraint;
            grid.constraintCount = columns;
        }
        foreach (var slot in slots)
            DropMarks.Clear(slot);
        Shown.Clear();
    }
}
