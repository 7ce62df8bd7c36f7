using Il2Cpp;

namespace PocketCompendium.Features.BestiaryPages.Ui;

/// <summary>
/// The twelve loot slots of the bestiary detail view, in order.
/// </summary>
internal static class BestiaryLootSlots
{
    /// <summary>
    /// Slot order matters: index i is always detail.loot{i}, so callers can pair entries by
    /// position.
    /// </summary>
    internal static UIBestiaryLoot[] From(UIBestiaryDetail detail) => new[]
    {
        detail.loot0, detail.loot1, detail.loot2, detail.loot3, detail.loot4,
        detail.loot5, detail.loot6, detail.loot7, detail.loot8, detail.loot9,
        detail.loot10, detail.loot11,
    };
}
