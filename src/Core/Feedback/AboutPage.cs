/*
 * Builds the About page of the settings window and answers its clicks. Build lays out, top to
 * bottom, a version line, an update notice when one applies, four link rows and the feedback
 * buttons, keeping the views in fields and returning the height it used. Each HandleInput call
 * polls those views for hover and clicks, so Build must run first, and again after Clear drops
 * them. A problem report reads the setup through SetupReader, puts the details on the clipboard,
 * opens the form link, and then swaps the help text for a note and a log-folder button.
 */
using System.Collections.Generic;
using MelonLoader;
using MelonLoader.Utils;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Game;
using PocketCompendium.Core.Ui;
using UnityEngine;
using UnityEngine.UI;
using Icons = PocketCompendium.Core.Ui.Icons;

namespace PocketCompendium.Core.Feedback;

public sealed class AboutPage : ISettingsContent
{
	private readonly string _version;
	private readonly string _build;
	private readonly IReadOnlyList<Feature> _features;

	/// <summary>
	/// Height of each link row; LinkRow also uses it to set aside the width of the external-link
	/// icon at the right end.
	/// </summary>
	private const float RowHeight = 30f;
	/// <summary>
	/// Left edge of the address column within a link row, to the right of the icon and the 118-wide
	/// name.
	/// </summary>
	private const float AddressX = 150f;
	private static readonly Color RowHover = new(1f, 1f, 1f, 0.04f);

	/// <summary>
	/// These views are set by Build and set back to null by Clear.
	/// </summary>
	private ButtonView? _report;
	private ButtonView? _idea;
	private ButtonView? _logFolder;
	private ButtonView? _download;
	private Label? _help;
	private Label? _reported;
	private readonly List<LinkRow> _links = [];

	public AboutPage(string version, string build, IReadOnlyList<Feature> features)
	{
		_version = version;
		// Keeps at most the first seven characters of the build, so a 40-character build string
		// shows as its first 7, and a shorter one is kept whole.
		_build = build.Length > 7 ? build[..7] : build;
		_features = features;
	}

	public string Title => "About";
	public Sprite Icon => Icons.Info;

	/// <summary>
	/// Each element is placed at the running y, which then moves down by the element's height plus
	/// a gap, so the returned y - origin is the page's full height.
	/// </summary>
	public float Build(RectTransform parent, float x, float y, float width)
	{
		var origin = y;

		var version = HudFactory.Label("version", parent, 12.5f, Theme.Muted, Align.Left);
		HudFactory.TopLeft(version.Rect, x, y, width, 18f);
		version.Value = $"Version {_version}, build {_build}, by VelneTix";
		y += 20f;

		// Wrapped sizes the label to its wrapped text height, so the gap below it stays 12
		// whatever the page width is.
		y += Wrapped("fanMade", parent,
			"A fan-made mod. Please report its problems here, not to the game's developers.",
			x, y, width, 12.5f, Theme.Muted).Rect.sizeDelta.y + 12f;

		// The Download button exists only in this case, and HandleInput checks _download for null
		// before polling it.
		if (UpdateCheck.NewerVersionOut)
		{
			var update = HudFactory.Label("update", parent, 12.5f, Theme.Gold, Align.Left);
			// The label ends 130 short of the right edge, which leaves room for the 120-wide
			// button and a 10 gap.
			HudFactory.TopLeft(update.Rect, x, y + 4f, width - 130f, 20f);
			update.Value = "A new version is out.";

			_download = new ButtonView(parent, "Download", ButtonStyle.Primary, 120f, 28f);
			HudFactory.TopLeft(_download.Rect, x + width - 120f, y, 120f, 28f);
			y += 40f;
		}

		HudFactory.TopLeft(HudFactory.Box("divider", parent, Theme.Line), x, y, width, 1f);
		y += 16f;

		// Links
		y = Section(parent, "Links", x, y, width);
		_links.Add(new LinkRow(parent, Icons.Globe, "Website", "guide-site.example",
			"https://guide-site.example", x, y, width));
		y += 32f;
		_links.Add(new LinkRow(parent, Icons.Code, "Source", "github.com/valdaza/ancient-kingdoms-mods",
			"https://github.com/valdaza/ancient-kingdoms-mods/tree/main/mods/PocketCompendium", x, y, width));
		y += 32f;
		_links.Add(new LinkRow(parent, Icons.MessageCircle, "Community", "Ancient Kingdoms Discord",
			"https://discord.gg/8MkSWjXwab", x, y, width));
		y += 32f;
		_links.Add(new LinkRow(parent, Icons.Coffee, "Support", "ko-fi.com/velnetix", "https://ko-fi.com/velnetix", x, y, width));
		// 44 rather than 32 leaves a 12 gap before the next section.
		y += 44f;

		// Feedback
		y = Section(parent, "Feedback", x, y, width);

		_report = new ButtonView(parent, "Report a problem", ButtonStyle.Primary, 170f, 32f);
		HudFactory.TopLeft(_report.Rect, x, y, 170f, 32f);

		_idea = new ButtonView(parent, "Suggest an idea", ButtonStyle.Secondary, 160f, 32f);
		// 182 is the first button's 170 width plus a 12 gap.
		HudFactory.TopLeft(_idea.Rect, x + 182f, y, 160f, 32f);
		y += 42f;

		// The help text and the note below share the same y, and ShowReported keeps only one of
		// them visible.
		_help = Wrapped("help", parent,
			"Each button opens a form on GitHub. No GitHub account? Post your problem or idea in the compendium channel on the game's Discord.",
			x, y, width, 12f, Theme.Dim);

		_reported = Wrapped("reported", parent,
			"The form now holds your setup's details, and so does your clipboard. Please attach MelonLoader/Latest.log to the form.",
			x, y, width, 12f, Theme.Muted);

		// The log button goes below the note's height, not the help text's, and y moves by that
		// amount even while the button is hidden.
		var logTop = _reported.Rect.sizeDelta.y + 8f;
		_logFolder = new ButtonView(parent, "Open the log folder", ButtonStyle.Secondary, 160f, 28f);
		HudFactory.TopLeft(_logFolder.Rect, x, y + logTop, 160f, 28f);

		// The page opens in the state before a report is sent: help text shown, note and log
		// button hidden.
		ShowReported(false);
		y += logTop + 28f;

		return y - origin;
	}

	/// <summary>
	/// Each view's Update refreshes its hover look and reports a click, so every visible view has
	/// to be polled on every call.
	/// </summary>
	public void HandleInput()
	{
		foreach (var link in _links)
		{
			if (link.Update())
				Application.OpenURL(link.Url);
		}

		if (_report!.Update())
			Report();

		if (_idea!.Update())
			Application.OpenURL($"{ProblemReport.FormUrl}?template=pocket-compendium-idea.yml");

		// activeSelf is checked first, so the hidden log button is never polled and cannot be
		// clicked before a report.
		if (_logFolder!.Rect.gameObject.activeSelf && _logFolder.Update())
			OpenLogFolder();

		if (_download != null && _download.Update())
			Application.OpenURL("https://guide-site.example/mods");
	}

	/// <summary>
	/// Only drops the references; HandleInput needs a fresh Build after this.
	/// </summary>
	public void Clear()
	{
		_links.Clear();
		_report = null;
		_idea = null;
		_logFolder = null;
		_download = null;
		_help = null;
		_reported = null;
	}

	// The form starts with the setup's details in its box, and the same
	// details are on the clipboard for anything it asks that we missed.
	private void Report()
	{
		// The facts are read at click time, so the play setting and the feature states are the
		// current ones.
		var facts = SetupReader.Read(_version, _build, _features);
		GUIUtility.systemCopyBuffer = ProblemReport.Details(facts);
		Application.OpenURL(ProblemReport.Link(facts));
		ShowReported(true);
	}

	private void ShowReported(bool reported)
	{
		_help!.SetActive(!reported);
		_reported!.SetActive(reported);
		_logFolder!.Rect.gameObject.SetActive(reported);
	}

	// Under Wine the folder opens through winebrowser; elsewhere, or when that
	// fails, it opens as a file URL.
	private static void OpenLogFolder()
	{
		// A Uri made from a directory path gives a file URI, which both branches below open.
		var url = new System.Uri(MelonEnvironment.MelonLoaderDirectory).AbsoluteUri;

		if (SetupReader.UnderWine)
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("winebrowser.exe", url)
				{
					UseShellExecute = false,
				});
				// On success the fallback below is skipped; only an exception falls through to it.
				return;
			}
			catch (System.Exception exception)
			{
				Log.Warning($"Could not open the log folder through winebrowser: {exception.Message}");
			}
		}

		Application.OpenURL(url);
	}

	/// <summary>
	/// Returns the y for the content below: the 16-high title plus a 6 gap.
	/// </summary>
	private static float Section(RectTransform parent, string title, float x, float y, float width)
	{
		var label = HudFactory.Label("section", parent, 10.5f, Theme.GroupTitle, Align.Left);
		label.Text.characterSpacing = 14f;
		HudFactory.TopLeft(label.Rect, x, y, width, 16f);
		label.Value = title.ToUpperInvariant();
		return y + 22f;
	}

	private static Label Wrapped(string name, RectTransform parent, string text,
		float x, float y, float width, float size, Color color)
	{
		var label = HudFactory.Label(name, parent, size, color, Align.Left);
		label.Text.enableWordWrapping = true;
		// Overflow keeps the wrapped text from being clipped, and the height set below fits it.
		label.Text.overflowMode = Il2CppTMPro.TextOverflowModes.Overflow;
		label.Text.alignment = Il2CppTMPro.TextAlignmentOptions.TopLeft;
		label.Value = text;

		// Passing the fixed width and a height of 0 asks for the wrapped height at that width,
		// which becomes the label's height.
		HudFactory.TopLeft(label.Rect, x, y, width, label.Text.GetPreferredValues(text, width, 0).y);
		return label;
	}

	/// <summary>
	/// One clickable row with an icon, a name, an address and an external-link mark, highlighted
	/// while the pointer is over it.
	/// </summary>
	private sealed class LinkRow
	{
		private readonly Image _background;
		private readonly Image _external;
		private readonly Label _address;

		public LinkRow(RectTransform parent, Sprite icon, string label, string address,
			string url, float x, float y, float width)
		{
			Url = url;

			_background = HudFactory.Sliced("link", parent, Shapes.Rounded, Color.clear, 0.45f);
			// A raycast target lets the transparent background still receive pointer hits across
			// the whole row.
			_background.raycastTarget = true;

			// Outset, so the highlighted box lands where the icon column starts.
			Rect = HudFactory.TopLeft(_background, x - 8f, y, width + 16f, RowHeight);

			HudFactory.TopLeft(HudFactory.Tinted("icon", Rect, icon, Theme.Control), 8f, 7f, 16f, 16f);

			var name = HudFactory.Label("label", Rect, 13.5f, Theme.Text, Align.Left);
			HudFactory.TopLeft(name.Rect, 32f, 0f, 118f, RowHeight);
			name.Value = label;

			_address = HudFactory.Label("address", Rect, 13f, Theme.Ready, Align.Left);
			// The +8 offsets the row's outset; for a width of 500 the address is 320 wide and
			// starts at 158.
			HudFactory.TopLeft(_address.Rect, AddressX + 8f, 0f, width - AddressX - RowHeight, RowHeight);
			_address.Value = address;

			_external = HudFactory.Tinted("external", Rect, Icons.ExternalLink, Theme.Dim);
			// In row coordinates the icon runs from width - 6 to width + 8, inside the row's 16 of
			// extra width.
			HudFactory.TopLeft(_external, width - 6f, 8f, 14f, 14f);
		}

		public RectTransform Rect { get; }
		public string Url { get; }

		public bool Update()
		{
			// Hover lights the row at 4% white and tints the external mark; the return value is
			// the click alone.
			var hovered = Pointer.Over(Rect);
			_background.color = hovered ? RowHover : Color.clear;
			_external.color = hovered ? Theme.Ready : Theme.Dim;

			return Pointer.Clicked(Rect);
		}
	}
}
