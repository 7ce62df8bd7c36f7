using UnityEngine;

namespace PocketCompendium.Core.Ui;

/// <summary>A settings page that lays itself out instead of listing setting rows.</summary>
public interface ISettingsContent
{
    string Title { get; }
    Sprite Icon { get; }

    /// <summary>Lays the page out from (x, y) and returns the height it used.</summary>
    float Build(RectTransform parent, float x, float y, float width);

    /// <summary>Called each frame while the pointer is over the page.</summary>
    void HandleInput();

    /// <summary>Drops the views Build made.</summary>
    void Clear();
}
