using Il2Cpp;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace PocketCompendium.Features.BestiaryPages.Ui;

/// <summary>
/// The marks an item wears in the bestiary - the fatecharm its drop requires,
/// that drop's odds, and the fact the player has met that drop.
///
/// Each mark is kept as a child of the loot slot, created on first use and
/// shown or hidden whenever the slot is bound.
/// </summary>
internal static class DropMarks
{
    /// <summary>
    /// Ensure finds marks by these child names, so renaming one makes already-bound slots grow a
    /// second copy.
    /// </summary>
    private const string Shade = "PC_ChanceShade";
    private const string Chance = "PC_Chance";
    private const string Fatecharm = "PC_Fatecharm";
    private const string Found = "PC_Found";

    private static readonly Color Dimmed = new(0.55f, 0.55f, 0.55f, 0.7f);

    /// <summary>
    /// Binds the slot's marks. A null chance or fatecharm hides that mark, so
    /// one call can leave a slot that holds neither undesignated.
    /// </summary>
    public static void Apply(UIBestiaryLoot slot, string chance, Sprite fatecharm, bool armed, bool found)
    {
        var parent = slot.transform;

        // A dark strip along the bottom of the tile, behind the chance text.
        var shade = Ensure(parent, Shade, () =>
        {
            var image = HudFactory.Box(Shade, parent, new Color(0f, 0f, 0f, 0.85f));
            image.sprite = Shapes.Shade;
            image.raycastTarget = false;
            Bottom(image.rectTransform, 24f);
            return image.gameObject;
        });

        var label = Ensure(parent, Chance, () =>
        {
            var made = HudFactory.Label(Chance, parent, 12f, Theme.Text, Align.Center, bold: true);
            made.Text.overflowMode = Il2CppTMPro.TextOverflowModes.Overflow;
            made.Text.raycastTarget = false;
            Bottom(made.Rect, 16f);
            return made.Go;
        });

        // The strip and text are shown or hidden together, so a slot never has a strip without
        // odds.
        shade.SetActive(chance != null);
        label.SetActive(chance != null);
        if (chance != null)
            label.GetComponent<Il2CppTMPro.TextMeshProUGUI>().text = chance;

        // The fatecharm icon in the top-left corner.
        var mark = Ensure(parent, Fatecharm, () =>
        {
            var image = HudFactory.Icon(Fatecharm, parent);
            image.raycastTarget = false;
            Corner(image.rectTransform, new Vector2(0f, 1f), new Vector2(1f, -1f), 18f);
            return image.gameObject;
        });

        mark.SetActive(fatecharm != null);
        if (fatecharm != null)
        {
            // Dimmed unless the fatecharm is armed.
            var image = mark.GetComponent<Image>();
            image.sprite = fatecharm;
            image.enabled = true;
            // The colour tints the sprite: grey at 0.7 alpha darkens and fades an unarmed charm.
            image.color = armed ? Color.white : Dimmed;
        }

        // A gold disc with a check in the top-right corner once the drop is found.
        var note = Ensure(parent, Found, () =>
        {
            var image = HudFactory.Tinted(Found, parent, Shapes.Disc, Theme.Ready);
            image.raycastTarget = false;
            Corner(image.rectTransform, new Vector2(1f, 1f), new Vector2(-2f, -2f), 14f);
            // A dark check inset inside the disc.
            var check = HudFactory.Icon("check", image.transform, Icons.Check);
            check.color = new Color(0.08f, 0.06f, 0.02f, 1f);
            check.raycastTarget = false;
            HudFactory.Stretch(check.rectTransform, new Vector2(2f, 2f), new Vector2(-2f, -2f));
            return image.gameObject;
        });

        // The found mark does not depend on the chance or the charm, so it can show alone.
        note.SetActive(found);

        // Last in the slot's hierarchy, so the marks draw over the tile in a
        // fixed order - shade, chance, charm, found.
        foreach (var item in new[] { shade, label, mark, note })
        {
            item.transform.localScale = Vector3.one;
            // This runs on every bind, so the marks stay above slot children added after they were
            // made.
            item.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Hides all of the slot's marks.
    /// </summary>
    public static void Clear(UIBestiaryLoot slot) => Apply(slot, null, null, false, false);

    private static GameObject Ensure(Transform parent, string name, System.Func<GameObject> create)
    {
        // Transform.Find only matches the slot's direct children by name, so each mark is created
        // once and reused on every later bind.
        var existing = parent.Find(name);
        return existing != null ? existing.gameObject : create();
    }

    /// <summary>
    /// Bottom-aligned, width-stretched to the parent with a small inset.
    /// </summary>
    private static void Bottom(RectTransform rect, float height)
    {
        rect.anchorMin = new Vector2(0f, 0f);
        rect.anchorMax = new Vector2(1f, 0f);
        rect.pivot = new Vector2(0.5f, 0f);
        rect.anchoredPosition = new Vector2(0f, 2f);
        // With stretched anchors, -4 width leaves 2 px on each side, so a 100 px tile gets a 96 px
        // strip raised 2 px.
        rect.sizeDelta = new Vector2(-4f, height);
    }

    private static void Corner(RectTransform rect, Vector2 anchor, Vector2 offset, float size)
    {
        // Because the pivot equals the anchor, the offset is measured from that corner, and the
        // mark sits 1 or 2 px inside it.
        rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
        rect.anchoredPosition = offset;
        rect.sizeDelta = new Vector2(size, size);
    }
}
