/*
 * Builds the boss-skills settings from a settings page as three tier chips, a compact-rows toggle
 * and a scaled panel host, and answers whether a given tier should be shown.
 */
using System;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Settings;
using PocketCompendium.Core.Ui;
using UnityEngine;
using Monster = Il2Cpp.Monster;

namespace PocketCompendium.Features.BossSkills
{
    public sealed class BossSkillsSettings
    {
        public BossSkillsSettings(SettingsPage page)
        {
            Tiers = page.Chips("Tiers", "Monsters with only a basic attack never appear, because they have no skills to count down.", new (string, bool, string, Func<Color>)[]
            {
                ("Bosses", true, "Bosses", () => GameAccess.TierColor(Tier.Boss)),
                ("Elites", true, "Elites", () => GameAccess.TierColor(Tier.Elite)),
                ("Fabled", true, "Fabled", () => GameAccess.TierColor(Tier.Fabled)),
            });
            Compact = page.Toggle("Compact", false, "Compact rows", "Smaller rows and icons. The panel's compact button switches this too.", true);
            Panel = new PanelHost(page, "Panel", PanelResize.Scale, new Vector2(200f, 150f), Vector2.zero, Vector2.zero, Vector2.zero);
        }

        public ToggleSetting Compact { get; }
        public PanelHost Panel { get; }
        public ChipsSetting Tiers { get; }

        /// <summary>
        /// Maps a tier to its chip by position, so it depends on the chip order built in the
        /// constructor: Boss is 0, Elite 1, and every other tier falls to 2, the Fabled chip.
        /// </summary>
        public bool Shows(Tier tier) => Tiers.Chips[tier switch { Tier.Boss => 0, Tier.Elite => 1, _ => 2 }].Setting.Value;
    }
}
