/*
 * This shows a given monster in the journal's Bestiary detail view. It points the detail singleton
 * at the monster on both sides of the journal's own OpenBestiary call and brings the journal to
 * the front. It then marks the matching slot in the elites-and-bosses grid and, while the Bestiary
 * pages feature is active, redraws the detail through its patch. Any exception is logged as a
 * warning and reported as false.
 */
using Il2Cpp;
using PocketCompendium.Core;
using UnityEngine;

namespace PocketCompendium.Features.BestiaryPages;

internal static class BestiaryPageOpener
{
    internal static bool Open(Monster monster)
    {
        // A name is required, because grid selection matches monsters by name and the warning
        // below quotes it.
        if (monster == null || string.IsNullOrEmpty(monster.nameEntity))
        {
            return false;
        }

        try
        {
            return OpenCore(monster);
        }
        catch (System.Exception ex)
        {
            Log.Warning($"Could not open Bestiary details for '{monster.nameEntity}': {ex.Message}");
            return false;
        }
    }

    private static bool OpenCore(Monster monster)
    {
        UIJournal? journal = UIJournal.singleton;
        UIBestiaryDetail? detail = UIBestiaryDetail.singleton;
        if (journal == null || journal.panel == null || detail == null)
        {
            return false;
        }

        detail.monster = monster;
        journal.OpenBestiary();

        // OpenBestiary can refresh detail info before assigning the requested monster to the existing view.
        detail.monster = monster;

        if (journal.rectTransformJournal != null)
        {
            // Moving the journal to the last sibling makes it render after, and so above, the
            // other children of its parent.
            journal.rectTransformJournal.SetAsLastSibling();
        }

        RefreshGridSelection(journal, monster);

        if (BestiaryPagesFeature.Active)
        {
            Patches.UIBestiaryDetailPatch.Draw(detail);
        }

        return true;
    }

    private static void RefreshGridSelection(UIJournal journal, Monster selectedMonster)
    {
        GameManager? gameManager = GameManager.singleton;
        if (gameManager == null || gameManager.elitesBosses == null || journal.content == null || journal.slotPrefab == null)
        {
            return;
        }

        // The grid is balanced against the list's count before children are paired with list
        // entries by index; the loop still stops at the smaller of the two counts.
        UIUtils.BalancePrefabs(journal.slotPrefab.gameObject, gameManager.elitesBosses.Count, journal.content);

        for (int i = 0; i < gameManager.elitesBosses.Count && i < journal.content.childCount; i++)
        {
            UIJournalSlot? slot = journal.content.GetChild(i).GetComponent<UIJournalSlot>();
            if (slot == null)
            {
                continue;
            }

            Monster monster = gameManager.elitesBosses[i];
            if (slot.frameSelected != null)
            {
                // Matching is by name rather than reference, so every slot whose monster shares
                // the selected name lights up, and all the other slots are cleared.
                slot.frameSelected.enabled = monster != null
                    && monster.nameEntity == selectedMonster.nameEntity;
            }
        }
    }
}
