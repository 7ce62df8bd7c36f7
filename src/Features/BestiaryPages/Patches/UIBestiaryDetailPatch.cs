using HarmonyLib;
using Il2Cpp;
using PocketCompendium.Core.Text;
using PocketCompendium.Features.BestiaryPages.Ui;

namespace PocketCompendium.Features.BestiaryPages.Patches;

/// <summary>
/// The bestiary page's update: for a monster the feature draws, the full page takes the place of the
/// game's; after it, each frame, the page's buttons follow the journal. Disable leaves the patch in
/// place, so both parts check that the feature is active.
/// </summary>
[HarmonyPatch(typeof(UIBestiaryDetail), "Update")]
internal static class UIBestiaryDetailPatch
{
    [HarmonyPrefix]
    private static bool DrawPage(UIBestiaryDetail __instance)
    {
        var journal = UIJournal.singleton;
        if (journal == null || journal.panel == null || !journal.panel.activeSelf || journal.currentTab != "Bestiary"
            || !BestiaryPagesFeature.Draws(__instance.monster))
            return true;
        Draw(__instance);
        // A page that failed is handed back to the game in this same frame.
        return !BestiaryPagesFeature.Draws(__instance.monster);
    }

    [HarmonyPostfix]
    private static void FollowJournal(UIBestiaryDetail __instance)
    {
        if (!BestiaryPagesFeature.Active) return;
        // The skills button takes the rightmost place, and the watch button the next one while it shows.
        bool skills = SkillsPanelController.OnBestiaryUpdate(__instance);
        WatchButtonController.OnBestiaryUpdate(__instance, skills ? 1 : 0);
    }

    /// <summary>The whole page of the detail's monster, as the game shows it for one the player has killed.</summary>
    internal static void Draw(UIBestiaryDetail detail)
    {
        var monster = detail.monster;
        try
        {
            detail.nameBoss.text = GameText.MonsterName(monster);
            detail.levelBoss.text = GameText.Level(monster.level.current);
            detail.zoneBoss.text = GameText.ZoneName("", monster.idZone);
            detail.healthBoss.text = monster.health.max.ToString();
            detail.damageBoss.text = monster.combat.damage.ToString();
            detail.loreBoss.text = GameText.WithEntityNames(monster.lore);
            BestiaryLootRenderer.Render(detail, monster);
        }
        catch (System.Exception error)
        {
            BestiaryPagesFeature.ReportPageFailure(monster, error);
            BestiaryLootRenderer.RestoreGameLayout(detail);
        }
    }
}
