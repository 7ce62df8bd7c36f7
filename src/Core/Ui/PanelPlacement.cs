using System;

namespace PocketCompendium.Core.Ui;

// Where a panel may come to rest, independent of the screen or the dragging to get it there, so the rule can be checked
// without either.
public readonly struct PanelPoint
{
    public readonly float X;
    public readonly float Y;

    public PanelPoint(float x, float y)
    {
        X = x;
        Y = y;
    }
}

public static class PanelPlacement
{
    // Keeps the panel within the canvas horizontally, its top edge inside the canvas, and at least visibleHeight of it
    // above the bottom edge.
    public static PanelPoint KeepVisible(
        float x,
        float y,
        float canvasWidth,
        float canvasHeight,
        float width,
        float height,
        float visibleHeight,
        float margin)
    {
        // Coordinates are measured from the canvas centre, with x and y at the panel's top-left
        // corner. With a canvas 1920 wide, margin 4 and width 300, x stays between -956 and 656.
        var minX = -canvasWidth * 0.5f + margin;
        var maxX = canvasWidth * 0.5f - margin - width;
        var maxY = canvasHeight * 0.5f - margin;
        // A panel shorter than visibleHeight must stay wholly above the bottom edge.
        var minY = -canvasHeight * 0.5f + margin + Math.Min(height, visibleHeight);

        // A panel wider than the canvas is pinned to the left edge.
        var clampedX = maxX < minX ? minX : Clamp(x, minX, maxX);
        // On a canvas too short for both limits, the top-edge limit wins.
        return new PanelPoint(clampedX, Clamp(y, minY, maxY));
    }

    private static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
}
