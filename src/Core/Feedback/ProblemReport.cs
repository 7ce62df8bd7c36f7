using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PocketCompendium.Core.Feedback;

/// <summary>
/// Filled by SetupReader.Read. Error in Stopped may be null when a feature failed without a
/// recorded error.
/// </summary>
public sealed class SetupFacts
{
	public string ModVersion;
	public string Build;
	public string GameVersion;
	public string? MelonLoaderVersion;
	public string System;
	public string Language;
	public PlaySetting Setting;
	public List<(string Name, string Version)> OtherMods = [];

	// Features the player switched off.
	public List<string> SwitchedOff = [];

	// Features that stopped after an error, with that error.
	public List<(string Name, string? Error)> Stopped = [];
}

// Link and details text for the in-game problem report.
public static class ProblemReport
{
	// The repository's issue form; the setup's details ride in the form's
	// details field.
	public const string FormUrl = "https://github.com/valdaza/ancient-kingdoms-mods/issues/new";
	public const string FormFile = "pocket-compendium-problem.yml";
	public const string DetailsField = "details";
	/// <summary>
	/// The limit is measured on the escaped link, where a space alone takes three characters (%20).
	/// </summary>
	public const int MaxLinkLength = 8000;

	public static string Details(SetupFacts facts) => Details(facts, int.MaxValue);

	// Shortens the error messages until the link fits under MaxLinkLength;
	// failing that, the form opens without details.
	public static string Link(SetupFacts facts)
	{
		// Only the error text shrinks: first whole, then 120, 40 and 0 characters per error. Every
		// other line stays full.
		foreach (var limit in new[] { int.MaxValue, 120, 40, 0 })
		{
			var link = LinkFor(Details(facts, limit));
			if (link.Length <= MaxLinkLength)
				return link;
		}

		// Even with every error cut, the details were too long, so the form opens empty.
		return LinkFor(string.Empty);
	}

	// A Windows drive path (C:\...) or a Unix path (/home/<user>/...), the
	// latter only where no word character or dot comes right before it, so a
	// path after a host name does not match.
	private static readonly Regex Directories = new(
		@"[A-Za-z]:\\(?:[^\\\r\n:""'<>|]*\\)+|(?<![\w.])/(?:[^/\r\n:""'<>|]*/)+",
		RegexOptions.Compiled
	);

	// Strips the directories from an error, so it names no user.
	public static string Impersonal(string error) => Directories.Replace(error ?? "", "");

	/// <summary>
	/// Any other value, NotInWorld included, reads as "not in a world".
	/// </summary>
	public static string SettingText(PlaySetting setting) =>
		setting switch
		{
			PlaySetting.Alone => "alone",
			PlaySetting.Hosting => "hosting a world",
			PlaySetting.Joined => "in a world someone else hosts",
			_ => "not in a world",
		};

	private static string LinkFor(string details) =>
		$"{FormUrl}?template={Uri.EscapeDataString(FormFile)}&{DetailsField}={Uri.EscapeDataString(details)}";

	private static string Details(SetupFacts facts, int errorLimit)
	{
		var builder = new StringBuilder();
		builder.Append("Pocket Compendium: ").Append(facts.ModVersion)
			.Append(" (build ").Append(facts.Build).Append(")\n");
		builder.Append("Game: ").Append(facts.GameVersion).Append('\n');
		builder.Append("MelonLoader: ").Append(facts.MelonLoaderVersion).Append('\n');
		builder.Append("System: ").Append(facts.System).Append('\n');
		builder.Append("Language: ").Append(facts.Language).Append('\n');
		builder.Append("Playing: ").Append(SettingText(facts.Setting)).Append('\n');

		builder.Append("Other mods: ");
		if (facts.OtherMods.Count == 0)
			builder.Append("none");
		else
			for (var i = 0; i < facts.OtherMods.Count; i++)
			{
				// Entries are separated by ", ", for example "A 1.0, B 2.1".
				if (i > 0) builder.Append(", ");
				builder.Append(facts.OtherMods[i].Name).Append(' ').Append(facts.OtherMods[i].Version);
			}
		builder.Append('\n');

		builder.Append("Switched off: ")
			.Append(facts.SwitchedOff.Count == 0
				? "none"
				: string.Join(", ", facts.SwitchedOff))
			.Append('\n');

		// No trailing newline. The text ends with the last error line, or with " none".
		builder.Append("Stopped after an error:");
		if (facts.Stopped.Count == 0)
			builder.Append(" none");

		foreach (var (name, error) in facts.Stopped)
			builder.Append('\n').Append("- ").Append(name).Append(": ")
				.Append(Shorten(FirstLine(Impersonal(error!)), errorLimit));

		return builder.ToString();
	}

	private static string FirstLine(string text)
	{
		// Keeps only the first line. For an exception's ToString that is the type and message,
		// without the stack trace.
		var end = text.IndexOfAny(['\r', '\n']);
		return (end < 0 ? text : text[..end]).Trim();
	}

	/// <summary>
	/// With a limit of 40, a 100-character error keeps its first 40 characters, trimmed, plus "
	/// (shortened)". A limit of 0 leaves only "(shortened)".
	/// </summary>
	private static string Shorten(string text, int limit) =>
		text.Length <= limit
			? text
			: limit > 0
				? text[..limit].TrimEnd() + " (shortened)"
				: "(shortened)";
}
