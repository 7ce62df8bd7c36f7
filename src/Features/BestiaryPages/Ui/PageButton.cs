/*
 * Builds a dark, bold-labelled button under the journal panel, forwarding clicks to the given
 * action. EnsureCreated has to run before Show, which returns early until then. Show activates the
 * button and places it by slot index from the panel's bottom-right corner, and Hide deactivates
 * it. While it is active, VisibleSelectable hands the Button to navigation code.
 */
using System;
using Il2Cpp;
using Il2CppTMPro;
using PocketCompendium.Core;
using PocketCompendium.Core.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace PocketCompendium.Features.BestiaryPages.Ui;

// A labelled button on the journal panel, placed in a row from the panel's
// right edge.
internal sealed class PageButton
{
    // The size of the block behind the label, and the gap between buttons.
    private const float Width = 110f;
    private const float Height = 40f;
    private const float Gap = 8f;

    private readonly string _name;
    private readonly Action _onClick;

    private GameObject _go;
    private RectTransform _rect;
    private Button _button;
    private TextMeshProUGUI _label;

    public PageButton(string name, Action onClick)
    {
        _name = name;
        _onClick = onClick;
    }

    // The button while it is shown, otherwise null
    public Selectable VisibleSelectable => _go != null && _go.activeInHierarchy ? _button : null;

    public void EnsureCreated(UIJournal journal)
    {
        // Once the object exists, later calls do nothing. A null journal or panel defers creation
        // to a later call.
        if (_go != null || journal == null || journal.panel == null) return;

        _go = new GameObject(_name);
        _go.transform.SetParent(journal.panel.transform, false);
        _rect = _go.AddComponent<RectTransform>();
        _rect.anchorMin = new Vector2(1f, 0f);
        _rect.anchorMax = new Vector2(1f, 0f);
        // Anchored at the panel's bottom-right corner with a top-right pivot, so a negative y
        // places the button below the panel's bottom edge.
        _rect.pivot = new Vector2(1f, 1f);
        _rect.sizeDelta = new Vector2(Width, Height);
        _go.AddComponent<Image>().color = new Color(0.15f, 0.15f, 0.18f, 0.95f);

        _button = _go.AddComponent<Button>();
        Action onClick = _onClick;
        // The lambda is wrapped in an Action and cast to UnityAction, the type AddListener takes.
        _button.onClick.AddListener((UnityAction)new Action(() => onClick()));

        var labelGo = new GameObject("Text");
        labelGo.transform.SetParent(_go.transform, false);
        labelGo.AddComponent<RectTransform>();
        _label = labelGo.AddComponent<TextMeshProUGUI>();

        // The Latin font matching the bestiary's lore text
        UIBestiaryDetail detail = UIBestiaryDetail.singleton;
        // The lore text's font is passed when present, else null. If LatinFont gives null, the
        // label keeps its default font.
        TMP_FontAsset font = GameText.LatinFont(detail != null && detail.loreBoss != null ? detail.loreBoss.font : null);
        if (font != null) _label.font = font;
        _label.fontSize = 18f;
        _label.fontStyle = FontStyles.Bold;
        _label.color = Color.white;
        _label.alignment = TextAlignmentOptions.Center;
        RectTransform labelRect = _label.GetComponent<RectTransform>();
        // These stretch the label over the whole button.
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.sizeDelta = Vector2.zero;
        labelRect.anchoredPosition = Vector2.zero;
    }

    public void Show(string text, Color colour, int slot)
    {
        if (_go == null) return;

        if (!_go.activeSelf) _go.SetActive(true);

        // Each slot steps 118 units left. Slot 0 sits at x -16 and slot 1 at -134, with the top
        // edge 8 units under the panel.
        _rect.anchoredPosition = new Vector2(-16f - slot * (Width + Gap), -8f);
        GameText.ApplyFont(_label);
        // Text and colour are assigned only when they differ from what is already shown.
        if (_label.text != text) _label.text = text;
        if (_label.color != colour) _label.color = colour;
    }

    public void Hide()
    {
        if (_go != null && _go.activeSelf) _go.SetActive(false);
    }
}
