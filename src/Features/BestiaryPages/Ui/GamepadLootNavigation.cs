/*
 * Hooks UIJournal.RefreshGamepadNavigation with a prefix and a postfix. The prefix skips the
 * journal's own refresh while the page drives gamepad focus and the selection already sits on a
 * page button, a shown loot slot or a skills entry. The postfix then writes explicit Navigation
 * links from the journal grid's right edge into the loot, through the loot rows, down to the page
 * buttons and across to the skills entries. Loot slots take part only after EnsureSelectable has
 * given them a Selectable. Update compares the EventSystem selection against _tooltipOwner and
 * shows a tooltip only when focus moves.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Il2Cpp;
using Il2CppTMPro;
using PocketCompendium.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace PocketCompendium.Features.BestiaryPages.Ui;

// Links the page's loot grid, page buttons and skills panel into the
// journal's gamepad navigation while the Bestiary tab is driven by a gamepad.
// RefreshGamepadNavigation is skipped while focus is on the page, and the
// links are set after it has run.
internal static class GamepadLootNavigation
{
    private const string BestiaryTab = "Bestiary";
    /// <summary>
    /// The object whose tooltip was last shown. Update returns early while the selection still
    /// equals it, so each focus change shows a tooltip once.
    /// </summary>
    private static GameObject _tooltipOwner;

    internal static void Patch(Harmony harmony)
    {
        try
        {
            var method = AccessTools.Method(typeof(UIJournal), nameof(UIJournal.RefreshGamepadNavigation));
            // AccessTools.Method gives null when the method is not found. Throwing sends that case
            // into the catch, so it ends in a logged warning instead of a null patch target.
            if (method == null) throw new MissingMethodException(nameof(UIJournal), nameof(UIJournal.RefreshGamepadNavigation));

            harmony.Patch(method,
                prefix: new HarmonyMethod(typeof(GamepadLootNavigation), nameof(KeepFocusOnPage)),
                postfix: new HarmonyMethod(typeof(GamepadLootNavigation), nameof(LinkPageToGrid)));
        }
        catch (Exception e) { Log.Warning($"Gamepad focus for Bestiary loot is unavailable: {e.Message}"); }
    }

    // A slot has to be a selectable to be focusable at all.
    internal static void EnsureSelectable(UIBestiaryLoot slot)
    {
        // Returning early when a Selectable already exists means repeated calls never add a second
        // component.
        if (slot == null || slot.GetComponent<Selectable>() != null) return;

        // No transition, and explicit navigation without links until the
        // page sets them.
        var selectable = slot.gameObject.AddComponent<Selectable>();
        selectable.transition = Selectable.Transition.None;
        selectable.navigation = new Navigation { mode = Navigation.Mode.Explicit };
    }

    // Shows the tooltip of whatever gamepad focus has just landed on.
    internal static void Update()
    {
        // Without a gamepad the selection counts as null, which clears any recorded owner below.
        GameObject selected = GameManager.isUsingGamepad ? CurrentSelection() : null;
        if (selected == _tooltipOwner) return;

        _tooltipOwner = null;
        if (selected == null) return;

        // A loot slot shows its own tooltip; anything else is offered to the
        // skills panel
        foreach (UIBestiaryLoot shown in BestiaryLootRenderer.ShownSlots)
        {
            if (shown == null || shown.gameObject != selected) continue;

            if (shown.tooltip != null && shown.tooltip.enabled) shown.tooltip.ShowToolTip();
            // The owner is recorded even when the tooltip is missing or disabled, so the slot is
            // not retried until focus leaves it.
            _tooltipOwner = selected;
            return;
        }

        // The owner is recorded only when the skills panel handled the object. Otherwise it stays
        // null, and ShowFocused is offered the same selection again on the next Update call.
        if (SkillsPanelController.ShowFocused(selected)) _tooltipOwner = selected;
    }

    /// <summary>
    /// A Harmony prefix that returns false skips the original. That happens only when the page is
    /// driven and focus is on one of its elements, so the journal's refresh cannot move focus off
    /// the page.
    /// </summary>
    private static bool KeepFocusOnPage(UIJournal __instance) =>
        !DrivesPage(__instance) || !IsPageSelectable(CurrentSelection());

    private static void LinkPageToGrid(UIJournal __instance)
    {
        // Harmony runs the postfix even when the prefix skipped the original, so links are
        // rewritten on every refresh while the page is driven.
        if (!DrivesPage(__instance)) return;

        var loot = LootSelectables();
        var buttons = PageButtons();
        var skills = SkillsPanelController.VisibleEntries;
        // Past this check, either loot or buttons has an element, so buttons[0] on the next lines
        // exists whenever loot is empty.
        if (loot.Count == 0 && buttons.Count == 0) return;

        // Clamped to both the boss list and the content's child count, so GetChild below never
        // reads past the content.
        int entryCount = GameManager.singleton != null && GameManager.singleton.elitesBosses != null
            ? Math.Min(GameManager.singleton.elitesBosses.Count, __instance.content.childCount)
            : 0;
        // A missing GridLayoutGroup counts as one column, and Max guards a constraint count of
        // zero or less.
        int gridWidth = Math.Max(1, __instance.content.GetComponent<GridLayoutGroup>()?.constraintCount ?? 1);

        Selectable entry = CurrentGridEntry(__instance, entryCount);
        Selectable firstLoot = loot.Count > 0 ? loot[0] : buttons[0];
        Selectable firstButton = buttons.Count > 0 ? buttons[0] : null;
        Selectable firstSkill = skills.Count > 0 ? skills[0] : null;

        // The right-hand edge of the journal grid leads into the loot
        for (int i = 0; i < entryCount; i++)
        {
            // Keeps the last column of each row plus the final entry. For example, width 3 with 7
            // entries links indices 2, 5 and 6.
            if (i % gridWidth != gridWidth - 1 && i != entryCount - 1) continue;

            var slot = __instance.content.GetChild(i).GetComponent<UIJournalSlot>();
            if (slot == null || slot.button == null) continue;

            var navigation = slot.button.navigation;
            navigation.selectOnRight = firstLoot;
            slot.button.navigation = navigation;
        }

        int columns = LootColumns();
        for (int i = 0; i < loot.Count; i++)
        {
            // Left from a row's first slot returns to the current grid entry. Right from a row's
            // last slot, or from the final slot, goes to the first skill, which is null without
            // skills. With 4 columns and 6 slots, slot 2's down has no slot 6, so it goes to the
            // first button.
            int column = i % columns;
            loot[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = column > 0 ? loot[i - 1] : entry,
                selectOnRight = column < columns - 1 && i + 1 < loot.Count ? loot[i + 1] : firstSkill,
                selectOnUp = i >= columns ? loot[i - columns] : null,
                selectOnDown = i + columns < loot.Count ? loot[i + columns] : firstButton,
            };
        }

        // Up from any button lands on the first slot of the last loot row. With 6 slots in 4
        // columns that is ((6-1)/4)*4 = slot 4.
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = loot.Count > 0 ? loot[((loot.Count - 1) / columns) * columns] : null,
                selectOnLeft = i > 0 ? buttons[i - 1] : entry,
                selectOnRight = i + 1 < buttons.Count ? buttons[i + 1] : firstSkill,
            };
        }

        // The skills panel runs top to bottom and leads left into the last
        // page button, or the first loot slot without one
        Selectable lastButton = buttons.Count > 0 ? buttons[buttons.Count - 1] : firstLoot;
        // The chain has null at both ends, so up from the first entry and down from the last do
        // not wrap.
        for (int i = 0; i < skills.Count; i++)
        {
            skills[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i > 0 ? skills[i - 1] : null,
                selectOnDown = i + 1 < skills.Count ? skills[i + 1] : null,
                selectOnLeft = lastButton,
            };
        }
    }

    /// <summary>
    /// Both the prefix and the postfix gate on this, so on another tab, with keyboard and mouse, or
    /// while input fields or skillbar assignment are active, the journal's navigation is left
    /// untouched.
    /// </summary>
    private static bool DrivesPage(UIJournal journal) =>
        BestiaryPagesFeature.Active
        && journal != null && journal.panel != null
        && journal.currentTab == BestiaryTab
        && GameManager.isUsingGamepad
        && GameManager.isLocalPlayerActive
        && !GameManager.IsGamepadSkillbarAssignmentActive
        && GameManager.IsGamepadMenuFocused(journal.panel)
        && !UIUtils.AnyInputActive();

    // The page buttons, the shown loot slots and the skills entries
    private static bool IsPageSelectable(GameObject selected)
    {
        if (selected == null) return false;

        foreach (Selectable button in PageButtons())
        {
            if (button.gameObject == selected) return true;
        }

        foreach (UIBestiaryLoot slot in BestiaryLootRenderer.ShownSlots)
        {
            if (slot != null && slot.gameObject == selected) return true;
        }

        foreach (Selectable skill in SkillsPanelController.VisibleEntries)
        {
            if (skill != null && skill.gameObject == selected) return true;
        }

        return false;
    }

    // The watch button first, then the skills button
    private static List<Selectable> PageButtons()
    {
        // The order here becomes the left-to-right order of the button links, and the last element
        // is where skills entries lead left.
        var buttons = new List<Selectable>(2);
        Selectable watch = WatchButtonController.VisibleButton;
        if (watch != null) buttons.Add(watch);
        Selectable skills = SkillsPanelController.VisibleButton;
        if (skills != null) buttons.Add(skills);
        return buttons;
    }

    private static List<Selectable> LootSelectables()
    {
        var result = new List<Selectable>();
        foreach (UIBestiaryLoot slot in BestiaryLootRenderer.ShownSlots)
        {
            // Inactive slots are left out so no link points at a hidden slot. Slots without a
            // Selectable are skipped as well.
            if (slot == null || !slot.gameObject.activeInHierarchy) continue;

            Selectable selectable = slot.GetComponent<Selectable>();
            if (selectable != null) result.Add(selectable);
        }

        return result;
    }

    // The loot grid's constraint count, at least one.
    private static int LootColumns()
    {
        UIBestiaryDetail panel = UIBestiaryDetail.singleton;
        // The loot grid is found as the parent of loot0.
        GridLayoutGroup group = panel != null && panel.loot0 != null
            ? panel.loot0.transform.parent.GetComponent<GridLayoutGroup>()
            : null;
        return Math.Max(1, group != null ? group.constraintCount : 1);
    }

    private static Selectable CurrentGridEntry(UIJournal journal, int entryCount)
    {
        Selectable fallback = null;
        for (int i = 0; i < entryCount; i++)
        {
            var slot = journal.content.GetChild(i).GetComponent<UIJournalSlot>();
            // Only active, interactable slots with a button count. The current entry wins;
            // otherwise the first such slot is used. The result is null when there are none, and
            // then the left links from loot and buttons lead nowhere.
            if (slot == null || slot.button == null || !slot.isActiveAndEnabled || !slot.button.IsInteractable()) continue;

            if (slot.IsCurrentEntry) return slot.button;
            fallback ??= slot.button;
        }

        return fallback;
    }

    private static GameObject CurrentSelection() =>
        EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
}
