using System;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BestiaryPages.Ui;

// Sizes the loot grid so that a count past what the prefab's cell holds
// still fits the panel, by shrinking the cell.
internal static class LootGridLayout
{
    // The prefab's cell.
    internal const float VanillaCell = 56f;

    // The smallest cell the grid is shrunk to.
    internal const float MinCell = 32f;

    internal static Layout For(int count, float width, float height, float spacingX, float spacingY)
    {
        Layout vanilla = Fit(VanillaCell, width, height, spacingX, spacingY);
        // The prefab's cell is kept whenever it already holds every entry.
        if (count <= vanilla.Capacity) return vanilla;

        // The largest cell that still holds everything
        for (float c = VanillaCell - 1f; c >= MinCell; c -= 1f)
        {
            Layout candidate = Fit(c, width, height, spacingX, spacingY);
            if (count <= candidate.Capacity) return candidate;
        }

        // Nothing holds everything: the smallest cell
        return Fit(MinCell, width, height, spacingX, spacingY);
    }

    private static Layout Fit(float cell, float width, float height,
        float spacingX, float spacingY)
    {
        // Spacing sits only between cells, so adding one gap to the width counts n cells in
        // n*cell+(n-1)*gap; e.g. width 400, gap 8 at cell 56 gives floor(408/64) = 6 columns.
        int columns = Math.Max(1, (int)Math.Floor((width + spacingX) / (cell + spacingX)));
        int rows = Math.Max(1, (int)Math.Floor((height + spacingY) / (cell + spacingY)));
        // Capacity is at least one, as both columns and rows are at least one.
        return new Layout(cell, columns, columns * rows);
    }

    internal readonly record struct Layout(float Cell, int Columns, int Capacity)
    {
        // The cell against the prefab's.
        internal float Scale => Cell / VanillaCell;
    }
}
