/*
 * Builds and runs an in-game settings window as a Unity UI tree on the overlay's window layer. It
 * has one page per feature, then the Layout page, then any custom content pages. The tree is built
 * the first time the window opens and is afterwards only shown or hidden. Selecting a page
 * destroys the previous page's rows and rebuilds them, storing each new control next to its
 * setting in typed lists. Each frame, Update checks the open key; then Refresh copies setting
 * values into those views, and HandleInput turns clicks, wheel scroll and bar drags back into
 * setting changes.
 */
using System.Collections.Generic;
using Il2CppTMPro;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Settings;
using PocketCompendium.Core.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem.Controls;

namespace PocketCompendium.Core.Ui;

// One window: a vertical nav down the left and the current page filling the rest. A page's rows are
// rebuilt when it is selected; Refresh only pushes the current setting values into those views.
public sealed class SettingsWindow
{
	/// <summary>
	/// The nav column and the scrolling pane both sit between the bar (top at BarHeight + 2 = 42)
	/// and the footer, so each is 560 - 42 - 54 = 464 units tall.
	/// </summary>
	private const float WindowWidth = 780f;
	private const float WindowHeight = 560f;
	private const float BarHeight = 40f;
	private const float NavWidth = 184f;
	private const float NavItemHeight = 34f;
	private const float FooterHeight = 54f;

	/// <summary>
	/// Controls in every row start at x = 185, written as a literal, which equals Pad + LabelWidth
	/// (20 + 165); changing either constant leaves that literal behind.
	/// </summary>
	private const float Pad = 20f;
	private const float LabelWidth = 165f;
	private const float ControlHeight = 26f;
	private const float HelpGap = 5f;

	private static readonly Color WindowBackground = new Color(0.047f, 0.059f, 0.082f, 1f);
	private static readonly Color NavBackground = new Color(1, 1, 1, 0.018f);
	/// <summary>
	/// Selected and hover tints are low-alpha overlays on the nav background, not solid colours.
	/// </summary>
	private static readonly Color NavSelected = new Color(0.906f, 0.698f, 0.29f, 0.06f);
	private static readonly Color NavHover = new Color(1, 1, 1, 0.04f);

	/// <summary>
	/// Feature pages and the Layout page carry a SettingsPage, custom pages carry an
	/// ISettingsContent instead, and only feature pages carry a Feature.
	/// </summary>
	private sealed class Page
	{
		public Page(string title, Sprite icon, SettingsPage settings, Feature feature, ISettingsContent content)
		{
			Title = title;
			Icon = icon;
			Settings = settings;
			Feature = feature;
			Content = content;
		}

		public string Title { get; }
		public Sprite Icon { get; }
		public SettingsPage Settings { get; }
		public Feature Feature { get; }
		public ISettingsContent Content { get; }
	}

	/// <summary>
	/// One entry in the left column; its full-size background rect is the area HandleInput tests
	/// for clicks and Refresh tests for hover.
	/// </summary>
	private sealed class NavItem
	{
		private readonly Page _page;
		private readonly Image _background;
		private readonly Image _bar;
		private readonly Image _icon;
		private readonly Label _label;

		public NavItem(RectTransform parent, Page page, float y)
		{
			_page = page;
			_background = HudFactory.Box("navItem", parent, Color.clear);
			_background.raycastTarget = true;
			Rect = HudFactory.TopLeft(_background, 0f, y, NavWidth, NavItemHeight);

			// A 2-unit strip on the item's left edge, enabled only while the item is selected.
			_bar = HudFactory.Box("bar", Rect, Theme.Ready);
			HudFactory.TopLeft(_bar, 0f, 0f, 2f, NavItemHeight);

			_icon = HudFactory.Tinted("icon", Rect, page.Icon, Theme.Control);
			HudFactory.TopLeft(_icon, 16f, 9f, 16f, 16f);

			_label = HudFactory.Label("label", Rect, 13.5f, Theme.Muted, Align.Left, false, false);
			HudFactory.TopLeft(_label.Rect, 42f, 0f, NavWidth - 50f, NavItemHeight);
			_label.Value = page.Title;
		}

		public RectTransform Rect { get; }

		/// <summary>
		/// Same as Refresh; hover is recomputed either way.
		/// </summary>
		public void SetSelected(bool selected) => Refresh(selected);

		public void Refresh(bool selected)
		{
			// A feature that has failed shows in the warning colour; one that is switched off is only dimmed.
			bool hover = !selected && Pointer.Over(Rect);
			bool failed = _page.Feature != null && _page.Feature.Failed;
			bool off = _page.Feature != null && !_page.Feature.Switch.Value;
			_background.color = selected ? NavSelected : hover ? NavHover : Color.clear;
			_bar.enabled = selected;
			// Failed outranks selected, which outranks the default: a selected page whose feature
			// failed shows the warning colour on icon and label, and the off state only matters
			// for an unselected, unfailed item.
			_icon.color = failed ? Theme.Cast : selected ? Theme.Ready : Theme.Control;
			_label.Color = failed ? Theme.Cast : selected ? Theme.Text : off ? Theme.Dim : Theme.Muted;
		}
	}

	/// <summary>
	/// The row classes below pair a setting with the view built for it, so Refresh and HandleInput
	/// can walk plain lists instead of searching the UI tree.
	/// </summary>
	private sealed class ToggleRow
	{
		public ToggleRow(ToggleSetting setting, SwitchView view)
		{
			Setting = setting;
			View = view;
		}

		public ToggleSetting Setting { get; }
		public SwitchView View { get; }
	}

	private sealed class ChoiceRow
	{
		public ChoiceRow(IChoiceSetting setting, SegmentedView view)
		{
			Setting = setting;
			View = view;
		}

		public IChoiceSetting Setting { get; }
		public SegmentedView View { get; }
	}

	private sealed class ActionRowView
	{
		public ActionRowView(ActionRow row, ButtonView button)
		{
			Row = row;
			Button = button;
		}

		public ActionRow Row { get; }
		public ButtonView Button { get; }
	}

	/// <summary>
	/// Views[i] is built from Setting.Chips[i]; Refresh and HandleInput both rely on that shared
	/// index.
	/// </summary>
	private sealed class ChipsRow
	{
		public ChipsRow(ChipsSetting setting, ChipView[] views)
		{
			Setting = setting;
			Views = views;
		}

		public ChipsSetting Setting { get; }
		public ChipView[] Views { get; }
	}

	private sealed class RangeRow
	{
		public RangeRow(RangeSetting setting, StepperView from, StepperView to, Label joiner)
		{
			Setting = setting;
			From = from;
			To = to;
			Joiner = joiner;
		}

		public RangeSetting Setting { get; }
		public StepperView From { get; }
		public StepperView To { get; }
		public Label Joiner { get; }
	}

	/// <summary>
	/// Set by the constructor to the most recently constructed window.
	/// </summary>
	public static SettingsWindow Current { get; private set; }

	/// <summary>
	/// False before the first Build and again after Destroy, because _root is null then.
	/// </summary>
	public bool IsOpen => _root != null && _root.activeSelf;

	private readonly IReadOnlyList<Feature> _features;
	private readonly LayoutSettings _layout;

	private GameObject _root;
	private RectTransform _window;
	private RectTransform _bar;
	private RectTransform _viewport;
	private RectTransform _content;
	private CanvasGroup _rowsGroup;
	private IconButton _close;
	private ButtonView _reset;
	private ButtonView _done;
	private SwitchView _headerSwitch;
	private Label _failedNote;
	/// <summary>
	/// Same order as _nav; one index in _selected addresses both lists.
	/// </summary>
	private readonly List<Page> _pages = new List<Page>();
	private readonly List<NavItem> _nav = new List<NavItem>();
	private readonly List<ToggleRow> _toggles = new List<ToggleRow>();
	private readonly List<ChoiceRow> _choices = new List<ChoiceRow>();
	private readonly List<ActionRowView> _actions = new List<ActionRowView>();
	private readonly List<ChipsRow> _chips = new List<ChipsRow>();
	private readonly List<RangeRow> _ranges = new List<RangeRow>();

	/// <summary>
	/// Kept across Close and Destroy, so reopening or rebuilding returns to the same page.
	/// </summary>
	private int _selected;
	/// <summary>
	/// Total height of the current page, set by BuildRows and used by Scroll to find how far the
	/// content can move.
	/// </summary>
	private float _contentHeight;
	private float _scroll;
	private bool _dragging;
	/// <summary>
	/// Pointer position at the previous drag frame, so each frame moves the window by only the new
	/// movement.
	/// </summary>
	private Vector2 _grab;

	/// <summary>
	/// Page order is the feature list in its given order, then Layout, then contentPages; nothing
	/// is built until the window is first opened.
	/// </summary>
	public SettingsWindow(IReadOnlyList<Feature> features, LayoutSettings layout, params ISettingsContent[] contentPages)
	{
		_features = features;
		_layout = layout;
		foreach (Feature feature in features)
			_pages.Add(new Page(feature.Title, feature.Icon, feature.Settings, feature, null));
		_pages.Add(new Page(layout.Page.Title, Icons.Move, layout.Page, null, null));
		// After Layout, so the custom pages come straight after it rather than above every
		// feature's own page.
		foreach (ISettingsContent page in contentPages)
			_pages.Add(new Page(page.Title, page.Icon, null, null, page));
		Current = this;
	}

	public void Toggle()
	{
		if (IsOpen) Close();
		else Open();
	}

	/// <summary>
	/// Build does work only the first time, so reopening shows the page and scroll position left at
	/// the last close.
	/// </summary>
	public void Open()
	{
		Build();
		_root.SetActive(true);
	}

	public void Open(Feature feature) => Open(feature.Settings);

	public void OpenLayout() => Open(_layout.Page);

	/// <summary>
	/// Pages are matched by reference. The loop does not break, so if several pages shared one
	/// SettingsPage the last would end up selected; if none matches, the current page stays.
	/// </summary>
	private void Open(SettingsPage settings)
	{
		Open();
		for (int index = 0; index < _pages.Count; index++)
			if (_pages[index].Settings == settings) Select(index);
	}

	public void Close()
	{
		// Also clears any drag, so a press held when the window closed cannot move it after
		// reopening.
		if (_root != null) _root.SetActive(false);
		_dragging = false;
	}

	public void Update()
	{
		// Unconditional so closing the window leaves the opener live.
		KeyControl key = _layout.SettingsKeyControl;
		if (key != null && key.wasPressedThisFrame && !Il2Cpp.UIUtils.AnyInputActive())
			Toggle();

		// Refresh runs before HandleInput, so a change made by this frame's input shows in the
		// views on the next frame.
		if (!IsOpen) return;
		Refresh();
		HandleInput();
	}

	/// <summary>
	/// Clears the built state so the next Open runs Build again; _pages and _selected are kept.
	/// </summary>
	public void Destroy()
	{
		if (_root != null) UnityEngine.Object.Destroy(_root);
		_root = null;
		_nav.Clear();
		ClearRows();
	}

	// --- building ---

	private void Build()
	{
		// Makes Build one-shot until Destroy sets _root back to null.
		if (_root != null) return;

		_root = HudFactory.Rect("PC_Settings", Overlay.Windows);
		_window = _root.GetComponent<RectTransform>();
		// Anchors and pivot at the centre put the window in the middle of the panel; DragWindow
		// later offsets anchoredPosition.
		_window.anchorMin = new Vector2(0.5f, 0.5f);
		_window.anchorMax = new Vector2(0.5f, 0.5f);
		_window.pivot = new Vector2(0.5f, 0.5f);
		_window.sizeDelta = new Vector2(WindowWidth, WindowHeight);
		_window.anchoredPosition = Vector2.zero;

		Image background = HudFactory.Sliced("background", _window, Shapes.Rounded, WindowBackground, 0.5f);
		HudFactory.Stretch(background, Vector2.zero, Vector2.zero);
		background.raycastTarget = true;
		// The frame is created after the background, so Unity draws it over the fill.
		HudFactory.Stretch(HudFactory.Sliced("frame", _window, Shapes.RoundedOutline, Theme.Line, 0.5f), Vector2.zero, Vector2.zero);

		Image accent = HudFactory.Tinted("accent", _window, Shapes.Fade, Theme.Gold);
		accent.type = Image.Type.Simple;
		accent.preserveAspect = false;
		// A 2-unit gold line inset 3 units from each side; the bar starts at y = 2 just beneath
		// it.
		HudFactory.TopLeft(accent, 3f, 0f, WindowWidth - 6f, 2f);

		BuildBar();
		BuildNav();
		BuildPane();
		BuildFooter();
		// Must come after BuildFooter, because Select shows or hides _reset.
		Select(_selected);
	}

	private void BuildBar()
	{
		Image bar = HudFactory.Box("bar", _window, Theme.Header);
		_bar = HudFactory.TopLeft(bar, 0f, 2f, WindowWidth, BarHeight);
		HudFactory.Place(HudFactory.Box("barLine", _bar, Theme.Line), Vector2.zero, new Vector2(1f, 0f), Vector2.zero, new Vector2(0f, 1f));

		Label title = HudFactory.Label("title", _bar, 15f, Theme.Gold, Align.Left, true, false);
		HudFactory.TopLeft(title.Rect, 16f, 0f, 220f, BarHeight);
		title.Value = "Pocket Compendium";
		Label subtitle = HudFactory.Label("subtitle", _bar, 13f, Theme.Muted, Align.Left, false, false);
		// The title's value is set before PreferredWidth is read, so the subtitle starts 10 units
		// past the measured title, e.g. a 150-unit title puts it at x = 176.
		HudFactory.TopLeft(subtitle.Rect, 16f + title.PreferredWidth + 10f, 0f, 200f, BarHeight);
		subtitle.Value = "Settings";

		_close = new IconButton(_bar, Icons.X, ControlHeight, 15f);
		// At x = 745 and 7 down, the 26-unit button is centred vertically in the 40-unit bar.
		HudFactory.TopLeft(_close.Rect, WindowWidth - 35f, 7f, ControlHeight, ControlHeight);
	}

	private void BuildNav()
	{
		Image nav = HudFactory.Box("nav", _window, NavBackground);
		float top = BarHeight + 2f;
		HudFactory.TopLeft(nav, 0f, top, NavWidth, WindowHeight - top - FooterHeight);
		HudFactory.TopLeft(HudFactory.Box("navLine", _window, Theme.Line), NavWidth, top, 1f, WindowHeight - top - FooterHeight);

		for (int index = 0; index < _pages.Count; index++)
			_nav.Add(new NavItem(nav.rectTransform, _pages[index], 10f + index * NavItemHeight));
	}

	private void BuildPane()
	{
		float top = BarHeight + 2f;
		GameObject viewport = HudFactory.Rect("viewport", _window);
		// The pane starts one unit right of the nav line and is 595 wide; RectMask2D clips rows
		// that scroll outside it.
		_viewport = HudFactory.TopLeft(viewport.GetComponent<RectTransform>(), NavWidth + 1f, top, WindowWidth - NavWidth - 1f, WindowHeight - top - FooterHeight);
		viewport.AddComponent<RectMask2D>();

		GameObject content = HudFactory.Rect("content", _viewport);
		// Height starts at zero; BuildRows sets it once a page's rows are measured.
		_content = HudFactory.TopLeft(content.GetComponent<RectTransform>(), 0f, 0f, _viewport.sizeDelta.x, 0f);
	}

	private void BuildFooter()
	{
		HudFactory.TopLeft(HudFactory.Box("footerLine", _window, Theme.Line), 0f, WindowHeight - FooterHeight, WindowWidth, 1f);

		_reset = new ButtonView(_window, "Reset this page", ButtonStyle.Link, 130f, 30f);
		HudFactory.TopLeft(_reset.Rect, 10f, WindowHeight - FooterHeight + 12f, 130f, 30f);

		_done = new ButtonView(_window, "Done", ButtonStyle.Primary, 96f, 32f);
		HudFactory.TopLeft(_done.Rect, WindowWidth - 112f, WindowHeight - FooterHeight + 11f, 96f, 32f);
	}

	// --- pages ---

	private void Select(int index)
	{
		_selected = index;
		for (int i = 0; i < _nav.Count; i++) _nav[i].SetSelected(i == index);
		// Only a page of setting rows has anything to reset; a custom content page has none.
		_reset.Rect.gameObject.SetActive(_pages[index].Settings != null);
		BuildRows(_pages[index]);
	}

	private void ClearRows()
	{
		// Every custom page is told to clear, not only the one shown, so none keeps views from a
		// previous build.
		foreach (Page page in _pages)
			page.Content?.Clear();
		_toggles.Clear();
		_choices.Clear();
		_actions.Clear();
		_chips.Clear();
		_ranges.Clear();
		// Nulled with the lists, so Refresh and HandleInput stop touching views from the old page.
		_headerSwitch = null;
		_failedNote = null;
		_rowsGroup = null;
		// _content is still null if Destroy runs before the window was ever built.
		if (_content == null) return;
		// Object.Destroy takes effect at the end of the frame, so the old children stay in the
		// tree for the rest of this frame.
		for (int index = _content.childCount - 1; index >= 0; index--)
			UnityEngine.Object.Destroy(_content.GetChild(index).gameObject);
	}

	private void BuildRows(Page page)
	{
		ClearRows();
		_scroll = 0f;
		// Usable width is the content width minus Pad on both sides: 595 - 40 = 555.
		float width = _content.sizeDelta.x - 40f;
		float y = 18f;

		Label title = HudFactory.Label("pageTitle", _content, 17f, Theme.Text, Align.Left, true, false);
		HudFactory.TopLeft(title.Rect, Pad, y, width - NavItemHeight - 12f, 24f);
		title.Value = page.Title;
		y += ControlHeight;

		if (page.Feature != null)
		{
			// The main switch sits in the header, away from the rest.
			_headerSwitch = new SwitchView(_content);
			// The switch is placed at the right edge, x = 20 + 555 - 34 = 541; the title and
			// summary are narrowed by 34 + 12 to leave room for it.
			HudFactory.TopLeft(_headerSwitch.Rect, Pad + width - NavItemHeight, 21f, NavItemHeight, 18f);

			y += WrappedText("summary", page.Feature.Summary, Pad, y, width - NavItemHeight - 12f, 12.5f, Theme.Muted, out _, null) + 4f;
			// The note is always created so Refresh can toggle it, but it only takes up space in y
			// when the feature has already failed at build time.
			float failed = WrappedText("failed", "Stopped after an error. Please report it on the About page.", Pad, y, width, 12.5f, Theme.Cast, out _failedNote, null);
			y += page.Feature.Failed ? failed + 2f : 0f;
			_failedNote.SetActive(page.Feature.Failed);
		}

		if (page.Content != null)
		{
			// A custom page lays itself out rather than using the table of rows below, so its
			// height has to be reported here instead of measured off the children.
			_contentHeight = y + page.Content.Build(_content, Pad, y, width) + 16f;
			_content.sizeDelta = new Vector2(_content.sizeDelta.x, _contentHeight);
			_content.anchoredPosition = Vector2.zero;
			return;
		}

		y += 10f;
		HudFactory.TopLeft(HudFactory.Box("divider", _content, Theme.Line), Pad, y, width, 1f);
		y += 8f;

		// All setting rows go under one CanvasGroup, so Refresh can dim them together with a
		// single alpha.
		GameObject rowsObject = HudFactory.Rect("rows", _content);
		RectTransform rows = HudFactory.TopLeft(rowsObject.GetComponent<RectTransform>(), 0f, y, _content.sizeDelta.x, 0f);
		_rowsGroup = rowsObject.AddComponent<CanvasGroup>();

		float rowY = 0f;
		// True right after a setting row; it decides both section spacing and whether a separator
		// is drawn.
		bool previous = false;
		foreach (SettingRow row in page.Settings.Rows)
			switch (row)
			{
				case SectionRow section:
					// A section title gets 14 units of space after a setting but only 6 at the
					// start or after a note.
					rowY += previous ? 14f : 6f;
					Label label = HudFactory.Label("section", rows, 10.5f, Theme.GroupTitle, Align.Left, false, false);
					label.Text.characterSpacing = 14f;
					HudFactory.TopLeft(label.Rect, Pad, rowY, width, 16f);
					label.Value = section.Title.ToUpperInvariant();
					rowY += 22f;
					previous = false;
					break;
				case NoteRow note:
					rowY += WrappedText("note", note.Text, 185f, rowY + 2f, width - LabelWidth, 12f, Theme.Dim, out _, rows) + 10f;
					previous = false;
					break;
				case ToggleSetting toggle:
				{
					rowY = AddSeparator(rows, rowY, width, previous);
					RowLabel(rows, toggle.Label, rowY, width);
					var view = new SwitchView(rows);
					HudFactory.TopLeft(view.Rect, 185f, rowY + 4f, NavItemHeight, 18f);
					_toggles.Add(new ToggleRow(toggle, view));
					// Each setting row is ControlHeight plus its help block plus 8; with 30 units
					// of help text that is 26 + 5 + 30 + 8 = 69.
					rowY += ControlHeight + HelpBelow(rows, toggle.Help, rowY + ControlHeight, width) + 8f;
					previous = true;
					break;
				}
				case IChoiceSetting choice:
				{
					rowY = AddSeparator(rows, rowY, width, previous);
					RowLabel(rows, choice.Label, rowY, width);
					string[] options = new string[choice.OptionCount];
					for (int index = 0; index < options.Length; index++)
						options[index] = choice.OptionLabel(index);
					// The segments fill the control column, 555 - 165 = 390 units for a full-width
					// page.
					var view = new SegmentedView(rows, width - LabelWidth, options);
					HudFactory.TopLeft(view.Rect, 185f, rowY, width - LabelWidth, ControlHeight);
					_choices.Add(new ChoiceRow(choice, view));
					rowY += ControlHeight + HelpBelow(rows, choice.Help, rowY + ControlHeight, width) + 8f;
					previous = true;
					break;
				}
				case ActionRow action:
				{
					rowY = AddSeparator(rows, rowY, width, previous);
					RowLabel(rows, action.Label, rowY, width);
					var view = new ButtonView(rows, action.Button, ButtonStyle.Secondary, 110f, ControlHeight);
					HudFactory.TopLeft(view.Rect, 185f, rowY, 110f, ControlHeight);
					_actions.Add(new ActionRowView(action, view));
					rowY += ControlHeight + HelpBelow(rows, action.Help, rowY + ControlHeight, width) + 8f;
					previous = true;
					break;
				}
				case ChipsSetting chips:
				{
					rowY = AddSeparator(rows, rowY, width, previous);
					RowLabel(rows, chips.Label, rowY, width);
					float x = 185f;
					ChipView[] views = new ChipView[chips.Chips.Count];
					for (int index = 0; index < views.Length; index++)
					{
						views[index] = new ChipView(rows, chips.Chips[index].Label);
						// Chips are laid out left to right with 6 units between them and do not
						// wrap.
						HudFactory.TopLeft(views[index].Rect, x, rowY + 1f, views[index].Width, ChipView.Height);
						x += views[index].Width + 6f;
					}
					_chips.Add(new ChipsRow(chips, views));
					rowY += ControlHeight + HelpBelow(rows, chips.Help, rowY + ControlHeight, width) + 8f;
					previous = true;
					break;
				}
				case RangeSetting range:
				{
					rowY = AddSeparator(rows, rowY, width, previous);
					RowLabel(rows, range.Label, rowY, width);
					var from = new StepperView(rows);
					// The stepper spans 185 to 275, the joiner 275 to 305 and the second stepper
					// 305 to 395.
					HudFactory.TopLeft(from.Rect, 185f, rowY, 90f, ControlHeight);
					var joiner = HudFactory.Label("to", rows, 12.5f, Theme.Muted, Align.Center, false, false);
					HudFactory.TopLeft(joiner.Rect, 275f, rowY, 30f, ControlHeight);
					joiner.Value = "to";
					var to = new StepperView(rows);
					HudFactory.TopLeft(to.Rect, 305f, rowY, 90f, ControlHeight);
					_ranges.Add(new RangeRow(range, from, to, joiner));
					rowY += ControlHeight + HelpBelow(rows, range.Help, rowY + ControlHeight, width) + 8f;
					previous = true;
					break;
				}
			}

		// rowY is relative to the rows object, so the page height adds the header offset y plus 16
		// of bottom space.
		rows.sizeDelta = new Vector2(_content.sizeDelta.x, rowY);
		_contentHeight = y + rowY + 16f;
		_content.sizeDelta = new Vector2(_content.sizeDelta.x, _contentHeight);
		// Resetting the position matches the _scroll of zero set at the start of BuildRows.
		_content.anchoredPosition = Vector2.zero;
	}

	// A thin rule between two settings that follow each other; none right after a section title or a note.
	private float AddSeparator(RectTransform parent, float y, float width, bool afterSetting)
	{
		if (!afterSetting) return y;
		HudFactory.TopLeft(HudFactory.Box("rowLine", parent, Theme.RowLine), Pad, y, width, 1f);
		// Returns the y below the line, so the next row's label starts 8 units lower.
		return y + 8f;
	}

	private static void RowLabel(RectTransform parent, string text, float y, float width)
	{
		Label label = HudFactory.Label("label", parent, 13.5f, Theme.Text, Align.Left, false, false);
		HudFactory.TopLeft(label.Rect, Pad, y, 155f, ControlHeight);
		label.Value = text;
	}

	private float HelpBelow(RectTransform parent, string help, float y, float width)
	{
		// A row with no help adds no height.
		if (string.IsNullOrEmpty(help)) return 0f;
		return HelpGap + WrappedText("help", help, 185f, y + HelpGap, width - LabelWidth, 12f, Theme.Dim, out _, parent);
	}

	private float WrappedText(string name, string text, float x, float y, float width, float size, Color color, out Label label, RectTransform parent = null)
	{
		// A null parent means the page header on _content; rows pass their own rows rect.
		label = HudFactory.Label(name, parent ?? _content, size, color, Align.Left, false, false);
		label.Text.enableWordWrapping = true;
		label.Text.overflowMode = TextOverflowModes.Overflow;
		label.Text.alignment = TextAlignmentOptions.TopLeft;
		// The same adjusted text is displayed and measured, so the returned height matches what is
		// drawn.
		text = Wrapping.KeepLastWordsTogether(text);
		label.Value = text;
		// The height is measured at the final width, and that height then becomes the label's rect
		// height.
		float height = label.Text.GetPreferredValues(text, width, 0f).y;
		HudFactory.TopLeft(label.Rect, x, y, width, height);
		return height;
	}

	private void Refresh()
	{
		Page page = _pages[_selected];
		if (page.Feature != null)
		{
			// A failed feature's switch reads off whatever the stored value is, and false goes as
			// the second argument.
			_headerSwitch?.Set(page.Feature.Switch.Value && !page.Feature.Failed, !page.Feature.Failed);
			_failedNote?.SetActive(page.Feature.Failed);
			// Dimmed rather than hidden, so the rows still read as the same page.
			if (_rowsGroup != null)
				_rowsGroup.alpha = page.Feature.Switch.Value && !page.Feature.Failed ? 1f : 0.5f;
		}

		foreach (ToggleRow row in _toggles)
			row.View.Set(row.Setting.Value, true);
		foreach (ChoiceRow row in _choices)
			row.View.Set(row.Setting.SelectedIndex);
		foreach (ChipsRow row in _chips)
			for (int index = 0; index < row.Views.Length; index++)
				row.Views[index].Set(row.Setting.Chips[index].Setting.Value, row.Setting.Chips[index].Dot());
		foreach (RangeRow row in _ranges)
		{
			// Enabled is asked every frame and both steppers and the joiner follow it.
			bool enabled = row.Setting.Enabled();
			row.From.Set(row.Setting.From, enabled);
			row.To.Set(row.Setting.To, enabled);
			row.Joiner.Color = enabled ? Theme.Muted : Theme.Dim;
		}

		// Nav items are refreshed every frame so hover and failed or off states stay current.
		for (int i = 0; i < _nav.Count; i++) _nav[i].Refresh(i == _selected);
	}

	private void HandleInput()
	{
		if (_close.Update() || _done.Update())
		{
			Close();
			// The closing click is claimed like any other press over the window.
			Pointer.Claim();
			return;
		}
		// Checked together with the page type, as custom pages have no reset button to press.
		if (_pages[_selected].Settings != null && _reset.Update())
			_pages[_selected].Settings.ResetShown();

		for (int index = 0; index < _nav.Count; index++)
			if (Pointer.Clicked(_nav[index].Rect))
			{
				Select(index);
				// Returns at once, because Select has just rebuilt the row lists and the rest of
				// this frame's input should not reach the new rows.
				return;
			}

		Feature feature = _pages[_selected].Feature;
		// The switch scrolls with the rows, so it too answers only over the viewport.
		if (_headerSwitch != null && feature != null && !feature.Failed && Pointer.Over(_viewport) && Pointer.Clicked(_headerSwitch.Rect))
			feature.Switch.Value = !feature.Switch.Value;

		if (Pointer.Over(_viewport))
		{
			_pages[_selected].Content?.HandleInput();

			foreach (ToggleRow row in _toggles)
				if (Pointer.Clicked(row.View.Rect))
					row.Setting.Value = !row.Setting.Value;
			foreach (ChoiceRow row in _choices)
			{
				// Without a press nothing can be chosen; OptionAtPointer gives a negative index
				// when the pointer is off every segment.
				if (!Pointer.Pressed) break;
				int index = row.View.OptionAtPointer();
				if (index >= 0)
				{
					Pointer.Claim();
					row.Setting.SelectedIndex = index;
				}
			}
			foreach (ActionRowView row in _actions)
				if (row.Button.Update())
					row.Row.Run();
			foreach (ChipsRow row in _chips)
				for (int index = 0; index < row.Views.Length; index++)
					if (Pointer.Clicked(row.Views[index].Rect))
						row.Setting.Chips[index].Setting.Value = !row.Setting.Chips[index].Setting.Value;
			foreach (RangeRow row in _ranges)
			{
				// Update returns a step amount that is added straight to the setting; any limit on
				// the result is left to the setting.
				row.Setting.From += row.From.Update();
				row.Setting.To += row.To.Update();
			}

			Scroll();
		}

		// Runs outside the viewport check, since the bar lies above the pane.
		DragWindow();

		// The window covers a game that is still running, so a press over it must not also reach the game.
		if (Pointer.Pressed && Pointer.Over(_window)) Pointer.Claim();
	}

	// Scroll runs 0..max; a positive anchoredPosition.y moves the content up, showing rows further down.
	private void Scroll()
	{
		// Example: a 800-unit page in the 464-unit viewport gives max = 336; one scroll unit of +1
		// from an offset of 0 asks for -40 and is clamped back to 0.
		float max = Mathf.Max(0f, _contentHeight - _viewport.sizeDelta.y);
		if (max <= 0f || Mathf.Approximately(Pointer.Scroll, 0f)) return;
		_scroll = Mathf.Clamp(_scroll - Pointer.Scroll * 40f, 0f, max);
		_content.anchoredPosition = new Vector2(0f, _scroll);
	}

	private void DragWindow()
	{
		// A drag begins only with a fresh press over the bar, and that press is claimed so it goes
		// no further.
		if (!_dragging && Pointer.Pressed && Pointer.Over(_bar))
		{
			Pointer.Claim();
			_dragging = true;
			_grab = Pointer.Position;
		}
		if (!_dragging) return;
		if (!Pointer.Held)
		{
			_dragging = false;
			return;
		}
		// Screen pixels to panel units: the panel is scaled, so a pixel of movement is less than one
		// anchoredPosition unit whenever the scale is above one.
		_window.anchoredPosition += (Pointer.Position - _grab) / Overlay.PanelScale;
		// Reset each frame so the next frame adds only its own movement, not the total since the
		// grab.
		_grab = Pointer.Position;
	}
}
