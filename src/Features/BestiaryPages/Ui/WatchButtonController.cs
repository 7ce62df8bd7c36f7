/*
 * Shows one page button on the journal's Bestiary detail that adds the displayed monster to the
 * watchlist or removes it. Each bestiary update checks the journal, tracker and watchlist, and
 * hides the button unless all are usable and the tracker knows the monster. Otherwise it records
 * the monster's key, creates the button once, and labels it "Watching" or "Watch". Clicks toggle
 * the last recorded key.
 */
using Il2Cpp;
using PocketCompendium.Core.Tracking;
using UnityEngine;

namespace PocketCompendium.Features.BestiaryPages.Ui;

internal static class WatchButtonController
{
    private static PageButton? _button;
    private static string? _key;

    internal static UnityEngine.UI.Selectable? VisibleButton => _button?.VisibleSelectable;

    public static void OnBestiaryUpdate(UIBestiaryDetail detail, int slot)
    {
        var journal = UIJournal.singleton;
        var tracker = Tracker.Current;
        var watchlist = Watchlist.Current;
        var monster = detail != null ? detail.monster : null;

        if (monster == null || journal == null || journal.panel == null || !journal.panel.activeSelf
            || journal.currentTab != "Bestiary" || watchlist is null || tracker is null
            || !tracker.Ready || tracker.Failed || tracker.Find(Catalogue.KeyOf(monster)) == null)
        {
            Hide();
            return;
        }

        // Kept so the click handler toggles the monster last shown. A spawned clone is keyed by the
        // name it was cloned from, as the tracker keys it.
        _key = Catalogue.KeyOf(monster);

        if (_button == null)
        {
            _button = new PageButton("PC_WatchButton", () => Toggle());
        }

        _button.EnsureCreated(journal);

        var watching = watchlist.Contains(_key);
        _button.Show(watching ? "Watching" : "Watch",
            watching ? Core.Ui.Theme.GroupTitle : Color.white, slot);
    }

    internal static void Hide() => _button?.Hide();

    private static void Toggle()
    {
        // Does nothing until an update has recorded a monster key.
        if (_key != null) Watchlist.Current?.Toggle(_key);
    }
}
