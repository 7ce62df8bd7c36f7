/*
 * This registers the Bestiary pages feature with four user toggles and a stored open/closed state
 * for the skills window. Other classes read them through static properties backed by the most
 * recently constructed instance. Enabling applies the Harmony patches once per session; disabling
 * restores the game's loot layout and hides the skills and watch buttons but leaves the patches
 * applied. Each update runs the Alt-click handler and gamepad loot navigation. Draws decides per
 * monster whether the custom page is used, and ReportPageFailure excludes a monster's name for the
 * rest of the session after its first drawing error.
 */
using Il2Cpp;
using Il2CppInterop.Runtime.Injection;
using MelonLoader;
using PocketCompendium.Core;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Settings;
using UnityEngine;

namespace PocketCompendium.Features.BestiaryPages;

public sealed class BestiaryPagesFeature : Feature
{
    /// <summary>
    /// The constructor sets this, and the static properties read settings through it; each property
    /// falls back differently when it is null.
    /// </summary>
    private static BestiaryPagesFeature? _instance;
    /// <summary>
    /// Patches are applied only once, even if the feature is enabled again after being disabled.
    /// </summary>
    private bool _patched;
    private readonly MelonPreferences_Entry<bool> _skillsOpen;

    public BestiaryPagesFeature() : base(
        "BestiaryPages",
        "Bestiary pages",
        "Shows every monster's full Bestiary page, with its lore, stats, drops and skills.")
    {
        SkillsButton = Settings.Toggle(
            "SkillsButton", true, "Skills panel",
            "Shows the monster's skills beside its page, with what each does, its cast time and cooldown. "
            + "Hover over a skill for its full mechanics.");
        DropChances = Settings.Toggle(
            "DropChances", true, "Drop chances",
            "Shows each item's chance to drop when you kill the monster. A Fatecharm in your main "
            + "inventory raises the chances shown.");
        UndiscoveredMonsters = Settings.Toggle(
            "UndiscoveredMonsters", true, "Undiscovered monsters",
            "Shows the name, level, zone, stats and lore of monsters you haven't discovered yet, "
            + "where the game shows ???.");
        UndiscoveredDrops = Settings.Toggle(
            "UndiscoveredDrops", true, "Undiscovered drops",
            "Lets you hover over drops you haven't found yet for their tooltip, where the game shows "
            + "only a black silhouette.");
        _skillsOpen = Settings.Stored<bool>("SkillsWindowOpen", true);
        _instance = this;
    }

    public ToggleSetting SkillsButton { get; }
    public ToggleSetting DropChances { get; }
    public ToggleSetting UndiscoveredMonsters { get; }
    public ToggleSetting UndiscoveredDrops { get; }

    /// <summary>
    /// Survives the feature being switched off, so reopening the journal shows it as it was left.
    /// </summary>
    internal static bool SkillsWindowOpen
    {
        // With no instance the window counts as open, matching the stored default of true.
        get { return _instance == null || _instance._skillsOpen.Value; }
        set
        {
            // The setting is written and saved only when the value actually changes, so repeated
            // identical assignments don't save again.
            if (_instance == null || _instance._skillsOpen.Value == value)
            {
                return;
            }

            _instance._skillsOpen.Value = value;
            _instance.Settings.Save();
        }
    }

    public override UnityEngine.Sprite? Icon => Core.Ui.Icons.BookOpen;

    /// <summary>
    /// Active requires the feature to be running and not marked failed; Draws and the page opener
    /// both gate custom drawing on it.
    /// </summary>
    internal static bool Active => _instance != null && _instance.Running && !_instance.Failed;
    /// <summary>
    /// Without an instance, the skills button defaults off, while drop chances and undiscovered
    /// drops default on.
    /// </summary>
    internal static bool ShowSkillsButton => _instance != null && _instance.SkillsButton.Value;
    internal static bool ShowDropChances => _instance == null || _instance.DropChances.Value;
    internal static bool ShowUndiscoveredDrops => _instance == null || _instance.UndiscoveredDrops.Value;

    protected internal override void Enable()
    {
        if (_patched)
        {
            return;
        }

        Patching.Apply(typeof(Patches.UIBestiaryDetailPatch));
        Ui.GamepadLootNavigation.Patch(Patching.Harmony);
        _patched = true;
    }

    protected internal override void Disable()
    {
        UIBestiaryDetail? detail = UIBestiaryDetail.singleton;
        if (detail != null)
        {
            Ui.BestiaryLootRenderer.RestoreGameLayout(detail);
        }

        Ui.SkillsPanelController.Hide();
        Ui.WatchButtonController.Hide();
    }

    protected internal override void Update()
    {
        BestiaryAltClickHandler.Update();
        Ui.GamepadLootNavigation.Update();
    }

    internal static bool Draws(Monster? monster)
    {
        if (!Active || monster == null)
        {
            return false;
        }

        // A monster whose page has already failed stays vanilla. A null name is checked as the
        // empty string, the same key ReportPageFailure records.
        if (FailedMonsters.Contains(monster.nameEntity ?? string.Empty))
        {
            return false;
        }

        // Active guarantees an instance here. An undiscovered monster gets the page only if that
        // toggle is on; otherwise the local player's bossesKilled must contain its name.
        return _instance!.UndiscoveredMonsters.Value || Discovered(monster);
    }

    private static bool Discovered(Monster monster)
    {
        Player player = Player.localPlayer;
        return player != null && player.bossesKilled.ContainsKey(monster.nameEntity);
    }

    // Names rather than references, so a rebuilt detail panel doesn't count as a new failure.
    private static readonly System.Collections.Generic.HashSet<string> FailedMonsters =
        new(System.StringComparer.Ordinal);

    internal static void ReportPageFailure(Monster? monster, System.Exception ex)
    {
        string name = monster != null ? monster.nameEntity ?? string.Empty : string.Empty;
        // Add returns false for a name already recorded, so each monster is logged once per
        // session; monsters with no name all share the empty key.
        if (!FailedMonsters.Add(name))
        {
            return;
        }

        // A single page going wrong would drag the game's UI down too, so this monster alone reverts to vanilla.
        Log.Error($"Bestiary pages could not draw the page of '{name}' and leave it to the game for this session: {ex}");
    }
}
