using System;
using System.Collections.Generic;
using Il2Cpp;
using Il2CppTMPro;
using PocketCompendium.Core;
using PocketCompendium.Core.Text;
using PocketCompendium.Core.Ui;
using PocketCompendium.Features.BestiaryPages.Model;
using PocketCompendium.Features.BestiaryPages.Skills;
using PocketCompendium.Features.BossSkills.Model;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace PocketCompendium.Features.BestiaryPages.Ui
{
    /// <summary>
    /// Reads a monster's real skill list off the game object and lays it out: every number
    /// comes from the skill asset, so it is the monster's own data at its own level.
    /// </summary>
    internal static class SkillsContent
    {
        private const float Pad = 32f;
        private const float Inner = 456f;
        private const float LabelColumn = 96f;

        private static Dictionary<string, UnityEngine.Sprite> _sprites;

        private static readonly Color Gold = new(0.918f, 0.875f, 0.647f, 1f);
        private static readonly Color White = new(0.95f, 0.95f, 0.93f, 1f);
        private static readonly Color Body = new(0.80f, 0.80f, 0.78f, 1f);
        private static readonly Color Muted = new(0.60f, 0.62f, 0.66f, 1f);
        private static readonly Color Line = new(1f, 1f, 1f, 0.10f);
        private static readonly Color CardTint = new(1f, 1f, 1f, 0.55f);

        private struct Entry
        {
            public MonsterSkillFacts Facts;
            public ScriptableSkill Skill;
            public string Name;
        }

        public static void Build(SkillsWindow window, Monster monster)
        {
            var content = window.Content;
            // Destroy only takes effect at the end of the frame, so the old children are still
            // counted and laid out this frame; the loop runs backwards so indices stay valid while
            // it walks.
            for (int i = content.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(content.GetChild(i).gameObject);

            var entries = window.Entries;
            // Entries must be cleared before any AddDetails call, or the selectables of the
            // previous monster would stay listed for the pad.
            entries.Clear();
            string monsterName = KeepTogether(GameText.MonsterName(monster));
            var read = Read(monster);
            var summary = new MonsterSkillSummary(read.ConvertAll(entry => entry.Facts));

            // y is the running distance down from the content's top edge; every block takes it and
            // returns where the next block starts.
            float y = 6f;
            y = Heading(content, "AT A GLANCE", y);
            y = DamageRow(content, summary, y);
            string threats = SkillCardText.Threats(summary);
            if (!string.IsNullOrEmpty(threats)) y = TextRow(content, "Threats", threats, y);
            y = Rule(content, y);

            // --- specials, one card each ---------------------------------------------

            var specials = read.FindAll(entry => entry.Facts.IsSpecial);
            if (specials.Count == 0)
            {
                y = Note(content, "No special skills.", y);
            }
            else
            {
                y = Heading(content, "SPECIAL SKILLS", y);
                // Longest cooldown first.
                var cards = specials.ConvertAll(entry => (float)entry.Facts.Delivery.cooldown);
                // ByCooldownDesc returns indices into cards, which line up with specials one to
                // one because both lists come from the same ConvertAll.
                foreach (int i in SkillOrdering.ByCooldownDesc(cards))
                {
                    y = Card(content, specials[i], monsterName, entries, y);
                }
            }

            // --- the rest: quick to read, one line each ------------------------------

            var basic = read.Find(entry => entry.Facts.Delivery.skill_index == 0);
            // Entry is a struct, so Find returns a default entry with null Facts when no skill has
            // index 0; the null check is the "not found" test.
            if (basic.Facts != null)
            {
                y = Heading(content, "BASIC ATTACK", y + 2f);
                y = OneLine(content, basic, monsterName, entries, y);
            }

            // Index 0 is the basic attack and is shown on its own above, so only later indices
            // count as passives here.
            var passives = read.FindAll(entry => entry.Facts.Delivery.skill_index > 0 && !entry.Facts.IsSpecial);
            if (passives.Count > 0)
            {
                y = Heading(content, "PASSIVE SKILLS", y + 2f);
                foreach (var entry in passives) y = OneLine(content, entry, monsterName, entries, y);
            }

            // The extra 8 leaves a margin under the last block before the scroll range is computed
            // from this height.
            window.SetContentHeight(y + 8f);
        }

        /// <summary>
        /// Reads the monster's skills with the level each one has; a skill without a level
        /// entry counts as learned only when it is learned by default.
        /// </summary>
        private static List<Entry> Read(Monster monster)
        {
            var list = new List<Entry>();
            var skills = monster.skills;
            var templates = skills != null ? skills.skillTemplates : null;
            // A monster with no skill component or no templates yields an empty list, which Build
            // shows as "No special skills."
            if (templates == null) return list;

            for (int index = 0; index < templates.Length; index++)
            {
                var skill = templates[index];
                if (skill == null) continue;

                // The level list is matched to the templates by index; when it is shorter than the
                // templates, the missing levels fall back to 1 or 0 by learnDefault.
                int level = skills.skills != null && index < skills.skills.Count
                    ? skills.skills[index].level
                    : (skill.learnDefault ? 1 : 0);
                try
                {
                    list.Add(new Entry
                    {
                        Facts = SkillEffectExtractor.From(skill, monster.combat.damage, monster.combat.magicDamage, level, index),
                        Skill = skill,
                        Name = GameText.SkillName(skill)
                    });
                }
                catch (Exception error)
                {
                    // One unreadable skill must not blank out the whole screen.
                    Log.Warning($"Skills window left out '{skill.name}' of '{monster.name}': {error.Message}");
                }
            }
            return list;
        }

        // --- one special, with its numbers -------------------------------------------

        private static float Card(UnityEngine.Transform parent, Entry entry, string monsterName,
            List<Selectable> entries, float y)
        {
            float top = y;
            // The card is created first so AddDetails can hang the tooltip on it, but its size is
            // only known at the end, after the text is laid out.
            var card = HudFactory.Sliced("card", parent, Sprite("tooltip2"), CardTint);
            AddDetails(card, entry, monsterName, entries);

            // The skill's own icon in the game's skill bar slot.
            const float slotSize = 52f;
            HudFactory.TopLeft(HudFactory.Sliced("slot", parent, Sprite("frame_slot_skillbar"), Color.white),
                Pad + 10f, top + 12f, slotSize, slotSize);
            HudFactory.TopLeft(HudFactory.Icon("icon", parent, entry.Skill.image),
                Pad + 15f, top + 17f, slotSize - 10f, slotSize - 10f);

            // The timing is right aligned; the name gets the rest of the row and wraps
            // when it will not fit.
            float nameLeft = Pad + 10f + slotSize + 12f;
            // The timing label spans the same 370 as the details, right aligned, so the name's
            // room is what the timing text leaves free.
            float timingWidth = 370f;
            var timing = Text(parent, Timing(entry.Facts), 13.7f, Muted,
                nameLeft, top + 10f, timingWidth, 22f, false);
            timing.Text.alignment = TextAlignmentOptions.Right;

            float timingUsed = Mathf.Ceil(timing.PreferredWidth);
            // For example, a timing using 150 leaves 370 - 150 - 12 = 208 for the name; it never
            // drops below 60.
            float nameWidth = Mathf.Max(60f, timingWidth - timingUsed - 12f);
            var title = Text(parent, entry.Name, 16f, White, nameLeft, top + 8f, nameWidth, 24f, false, bold: true);
            // The text is laid out at its own width, so a long name has to be given more
            // room and wrapped, or it runs straight over the timing.
            float detailsTop = top + 34f;
            if (title.PreferredWidth > nameWidth)
            {
                title.Text.enableWordWrapping = true;
                title.Text.overflowMode = TextOverflowModes.Overflow;
                title.Text.alignment = TextAlignmentOptions.TopLeft;
                title.LocalizedValue = Wrapping.KeepLastWordsTogether(entry.Name);
                // The height is measured with wrapping on and at nameWidth, so it matches what
                // will actually be drawn.
                float height = Mathf.Ceil(title.Text.GetPreferredValues(title.Text.text, nameWidth, 0f).y);
                HudFactory.TopLeft(title.Rect, nameLeft, top + 10f, nameWidth, height);
                // The details move down by the wrapped title's height instead of the fixed 34 of a
                // one-line title.
                detailsTop = top + 14f + height;
            }

            var details = Text(parent, SkillCardText.Sentence(entry.Facts, monsterName), 14f, Body,
                nameLeft, detailsTop, 370f, 20f, wrap: true);

            // A card is at least 76 high so the 52 slot icon plus its margins always fits, even
            // with short text.
            float cardHeight = Mathf.Max(76f, detailsTop - top + details.Rect.sizeDelta.y + 12f);
            HudFactory.TopLeft(card, Pad, top, Inner, cardHeight);
            // Moved behind the slot, icon and text that were added after it, or its background
            // would cover them.
            card.transform.SetAsFirstSibling();
            return y + cardHeight + 6f;
        }

        private static float OneLine(UnityEngine.Transform parent, Entry entry, string monsterName,
            List<Selectable> entries, float y)
        {
            // A transparent hover target behind each line, so its detail shows like the card's.
            var line = HudFactory.Box("line", parent, Color.clear);
            AddDetails(line, entry, monsterName, entries);

            // The skill's own icon, small so a dozen lines do not turn into a wall.
            const float slotSize = 34f;
            HudFactory.TopLeft(HudFactory.Sliced("slot", parent, Sprite("frame_slot_skillbar"), Color.white),
                Pad, y, slotSize, slotSize);
            HudFactory.TopLeft(HudFactory.Icon("icon", parent, entry.Skill.image),
                Pad + 4f, y + 4f, slotSize - 8f, slotSize - 8f);
            var text = Text(parent, SkillCardText.Line(entry.Facts, KeepTogether(entry.Name), monsterName),
                14f, Body, Pad + slotSize + 10f, y + 1f, Inner - slotSize - 10f, 34f, wrap: true);
            // With a minimum of 40, a one-line entry still fits the 34 slot; the hover box is 4
            // shorter so neighbouring lines do not overlap.
            float height = Mathf.Max(40f, text.Rect.sizeDelta.y + 8f);
            HudFactory.TopLeft(line, Pad, y, Inner, height - 4f);
            return y + height;
        }

        // --- fixed text blocks --------------------------------------------------------

        private static float Heading(UnityEngine.Transform parent, string text, float y)
        {
            y += 6f;
            // Heading takes 6 above and 24 below its start, so a heading costs 30 in all.
            Text(parent, text, 12.5f, Gold, Pad, y, Inner, 18f, false).Text.characterSpacing = 10f;
            return y + 24f;
        }

        private static float TextRow(UnityEngine.Transform parent, string label, string text, float y)
        {
            Text(parent, label, 15f, Muted, Pad, y, LabelColumn, 24f, false);
            var value = Text(parent, text, 15f, White, Pad + LabelColumn, y + 1f, 360f, 24f, wrap: true);
            // A wrapped value pushes the next row down by its own height plus 6, at least 28.
            return y + Mathf.Max(28f, value.Rect.sizeDelta.y + 6f);
        }

        /// <summary>Resist icons next to their damage figures, same sprites the book resistances use.</summary>
        private static readonly Dictionary<string, string> ResistIcons = new(StringComparer.Ordinal)
        {
            ["Physical"] = "armor",
            ["Magic"] = "magic_resist",
            ["Fire"] = "fire_resist",
            ["Cold"] = "cold_resist",
            ["Poison"] = "poison_resist",
            ["Disease"] = "disease_resist"
        };

        private static float DamageRow(UnityEngine.Transform parent, MonsterSkillSummary summary, float y)
        {
            // With no damage types, no label is drawn and no space taken.
            if (summary.DamageTypes.Count == 0) return y;

            Text(parent, "Damage", 15f, Muted, Pad, y, LabelColumn, 24f, false);

            // Several types go on to a new row once they will not fit.
            float left = Pad + LabelColumn;
            float right = Pad + Inner;
            float x = left;
            foreach (var type in summary.DamageTypes)
            {
                var number = Text(parent, type.Key + " " + SkillText.Number(type.Value),
                    15.5f, White, x, y, 200f, 24f, false);
                bool hasIcon = ResistIcons.TryGetValue(type.Key, out var icon);
                // The width includes the 26 icon space so the wrap test below checks the whole
                // item.
                float width = (hasIcon ? 26f : 0f) + Mathf.Ceil(number.PreferredWidth);

                // The first item on a row never wraps, so a single item wider than the row still
                // goes on it rather than looping to a new row.
                if (x > left && x + width > right)
                {
                    x = left;
                    y += 28f;
                }

                if (hasIcon)
                {
                    HudFactory.TopLeft(HudFactory.Icon("icon", parent, Sprite(icon)), x, y + 1f, 22f, 22f);
                }

                HudFactory.TopLeft(number.Rect, x + (hasIcon ? 26f : 0f), y, 200f, 24f);
                // 18 is the gap between items on a row.
                x += width + 18f;
            }
            return y + 28f;
        }

        private static float Rule(UnityEngine.Transform parent, float y)
        {
            y += 4f;
            HudFactory.TopLeft(HudFactory.Box("rule", parent, Line), Pad, y, Inner, 1f);
            return y + 10f;
        }

        private static float Note(UnityEngine.Transform parent, string text, float y)
        {
            var note = Text(parent, text, 14.5f, Muted, Pad, y, Inner, 22f, wrap: true);
            return y + note.Rect.sizeDelta.y + 10f;
        }

        private static string KeepTogether(string name)
        {
            // TextMeshPro's nobr tag keeps the name from breaking across lines.
            return "<nobr>" + name + "</nobr>";
        }

        private static string Timing(MonsterSkillFacts facts)
        {
            string cast = facts.Delivery.cast_time > 0d
                ? Utils.PrettySeconds((float)facts.Delivery.cast_time) + " cast"
                : "Instant cast";
            return cast + "    " + Utils.PrettySeconds((float)facts.Delivery.cooldown) + " cooldown";
        }

        // --- tooltips -------------------------------------------------------------------

        /// <summary>
        /// Hover detail for a skill through the game's own tooltip, plus a selectable so the
        /// entry can be reached and shown from the pad.
        /// </summary>
        private static void AddDetails(Image target, Entry entry, string monsterName, List<Selectable> entries)
        {
            // The tooltip and selectable only react to the pointer when the image takes raycasts;
            // the line boxes are transparent, so they need it set.
            target.raycastTarget = true;
            var tooltip = target.gameObject.AddComponent<UIShowToolTip>();
            tooltip.enabled = true;

            tooltip.text = Wrapping.KeepLastWordsTogether(SkillCardDetails.Hover(entry.Facts, entry.Name, monsterName));

            // No colour transition: the entries are plain hover targets.
            var selectable = target.gameObject.AddComponent<Selectable>();
            selectable.transition = Selectable.Transition.None;
            // Explicit navigation with no neighbours, so automatic navigation leaves it alone.
            var navigation = new Navigation();
            navigation.mode = Navigation.Mode.Explicit;
            // A new Navigation has no up, down, left or right targets, so the entry is reached
            // only through code that selects it.
            selectable.navigation = navigation;
            entries.Add(selectable);
        }

        // --- controls ------------------------------------------------------------------

        /// <summary>
        /// A label placed at the given corner; a wrapped one grows to the height its text needs.
        /// </summary>
        private static Label Text(UnityEngine.Transform parent, string text, float size, Color color,
            float x, float y, float width, float height, bool wrap, bool bold = false)
        {
            var label = HudFactory.Label("text", parent, size, color, Align.Left, bold);
            HudFactory.TopLeft(label.Rect, x, y, width, height);
            if (wrap)
            {
                // Applied before the text is set, so the measured height below is for the same
                // string that is shown.
                text = Wrapping.KeepLastWordsTogether(text);
                label.Text.enableWordWrapping = true;
                label.Text.overflowMode = TextOverflowModes.Overflow;
                label.Text.alignment = TextAlignmentOptions.TopLeft;
            }
            label.LocalizedValue = text;
            if (wrap)
            {
                // Read the preferred height while the same word wrapping is still set: with
                // it off the message is one long line.
                float preferred = label.Text.GetPreferredValues(text, width, 0f).y;
                // A wrapped label never gets shorter than the height it was asked for.
                HudFactory.TopLeft(label.Rect, x, y, width, Mathf.Max(height, Mathf.Ceil(preferred)));
            }
            return label;
        }

        /// <summary>A loaded game sprite by name, or null when there is none.</summary>
        private static UnityEngine.Sprite Sprite(string name)
        {
            // The sprite table is built once on first use and kept; a sprite loaded later is not
            // found. With duplicate names the first one seen wins.
            if (_sprites == null)
            {
                _sprites = new Dictionary<string, UnityEngine.Sprite>(StringComparer.Ordinal);
                foreach (var sprite in Resources.FindObjectsOfTypeAll<UnityEngine.Sprite>())
                {
                    if (sprite != null && !_sprites.ContainsKey(sprite.name)) _sprites[sprite.name] = sprite;
                }
            }
            return _sprites.TryGetValue(name, out var found) ? found : null;
        }
    }
}
