/*
 * Gathers the facts that describe the running setup into a SetupFacts for a problem report. Read
 * collects game, loader, system, language and play setting, lists other loaded plugins and mods,
 * and sorts the given features into stopped or switched off. Wine detection and the system name
 * are each worked out once and kept in static fields, and native failures there are logged and
 * absorbed instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Il2CppMirror;
using MelonLoader;
using MelonLoader.Utils;
using PocketCompendium.Core.Features;
using PocketCompendium.Core.Game;
using UnityEngine;

namespace PocketCompendium.Core.Feedback;

// What the running setup is, read for the details of a problem report.
public static class SetupReader
{
	public static SetupFacts Read(string modVersion, string build, IReadOnlyList<Feature> features)
	{
		var facts = new SetupFacts
		{
			ModVersion = modVersion,
			Build = build,
			GameVersion = UnityEngine.Application.version,
			MelonLoaderVersion = typeof(MelonLoader.MelonMod).Assembly.GetName().Version?.ToString(3),
			System = SystemName(),
			Language = Il2Cpp.GameManager.languageSelected,
			Setting = Setting(),
		};

		foreach (var mod in MelonPlugin.RegisteredMelons)
			facts.OtherMods.Add((mod.Info.Name, mod.Info.Version));

		// Plugins are all listed; mods skip the one named Pocket Compendium, so the report does
		// not list itself.
		foreach (var mod in MelonMod.RegisteredMelons)
			if (mod.Info.Name != "Pocket Compendium")
				facts.OtherMods.Add((mod.Info.Name, mod.Info.Version));

		foreach (var feature in features)
		{
			// Failure is checked first, so a failed feature that is also switched off is listed
			// only as stopped.
			if (feature.Failed)
				facts.Stopped.Add((feature.Title, feature.Failure?.ToString()));
			else if (!feature.Switch.Value)
				facts.SwitchedOff.Add(feature.Title);
		}

		return facts;
	}

	/// <summary>
	/// Being in a world with neither a server nor a client active also counts as not in a world.
	/// </summary>
	public static PlaySetting Setting()
	{
		if (!GameAccess.InWorld)
			return PlaySetting.NotInWorld;

		// With a server running, the saved game mode tells hosting for others
		// apart from playing alone.
		if (NetworkServer.active)
			return PlayerPrefs.GetInt("gameMode", 0) != 0
				? PlaySetting.Hosting
				: PlaySetting.Alone;

		return NetworkClient.active ? PlaySetting.Joined : PlaySetting.NotInWorld;
	}

	/// <summary>
	/// Signatures used to call the Wine exports through function pointers.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate IntPtr WineGetVersion();

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void WineGetHostVersion(out IntPtr sysname, out IntPtr release);

	// Whether the game runs under Wine, which exports wine_get_version from
	// ntdll.dll.
	private static bool? _underWine;

	public static bool UnderWine
	{
		get
		{
			if (_underWine is null)
			{
				try
				{
					var ntdll = NativeLibrary.Load("ntdll.dll");
					// The presence of the export alone decides; a load failure is logged and
					// stored as false.
					_underWine = NativeLibrary.TryGetExport(ntdll, "wine_get_version", out _);
				}
				catch (Exception exception)
				{
					Log.Warning($"Could not tell whether the game runs under Wine: {exception.Message}");
					_underWine = false;
				}
			}

			return _underWine.Value;
		}
	}

	/// <summary>
	/// Holds the first computed system name; later calls return it unchanged.
	/// </summary>
	private static string? _system;

	// The Windows version, or under Wine the Wine version and the host system
	// it runs on. A failure keeps what is known so far rather than throwing.
	private static string SystemName()
	{
		if (_system != null)
			return _system;

		// Set before any native probing, so every early return or caught failure below still
		// yields this Windows text.
		_system = $"Windows {Environment.OSVersion.Version}";

		if (!UnderWine)
			return _system;

		IntPtr ntdll, versionExport, hostExport;

		try
		{
			ntdll = NativeLibrary.Load("ntdll.dll");

			if (!NativeLibrary.TryGetExport(ntdll, "wine_get_version", out versionExport))
				return _system;

			var wineVersion = Marshal.PtrToStringAnsi(
				Marshal.GetDelegateForFunctionPointer<WineGetVersion>(versionExport)()
			)!;

			string? hostSystem = null;
			// The host export is optional; without it the text names only the Wine version, and
			// the release output is ignored.
			if (NativeLibrary.TryGetExport(ntdll, "wine_get_host_version", out hostExport))
			{
				Marshal.GetDelegateForFunctionPointer<WineGetHostVersion>(hostExport)(
					out var sysname, out _
				);
				hostSystem = Marshal.PtrToStringAnsi(sysname);
			}

			// A sysname of Darwin reads " on macOS", a null or empty one adds nothing, and any
			// other, such as Linux, reads " on Linux".
			_system = $"Wine {wineVersion}{(hostSystem switch
			{
				"Darwin" => " on macOS",
				null or "" => "",
				_ => $" on {hostSystem}",
			})}";
		}
		catch (Exception exception)
		{
			Log.Warning($"Could not read the Wine version for a problem report: {exception.Message}");
		}

		return _system;
	}
}
