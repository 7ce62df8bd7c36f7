/*
 * Spots dungeon renewal lines in the server's important messages by reading the message string
 * ahead of the game's own RPC handler and handing it to the current tracker.
 */
using HarmonyLib;
using Il2CppMirror;
using Il2Cpp;

namespace PocketCompendium.Core.Tracking;

/// <summary>
/// One dungeon renewal.
/// </summary>
public static class RenewalNotice
{
  private const string Renewed = " has been renewed!";

  /// <summary>The dungeon's name, or null when the line is no renewal.</summary>
  public static string ZoneName(string message)
  {
    if (message == null || !message.EndsWith(Renewed, System.StringComparison.Ordinal))
      return null;
    // E.g. "Crypt has been renewed!" gives "Crypt"; the suffix alone gives null.
    string name = message.Substring(0, message.Length - Renewed.Length).Trim();
    return name.Length > 0 ? name : null;
  }
}

/// <summary>
/// Reads the server's important messages for dungeon renewals.
/// </summary>
[HarmonyPatch(typeof(Player), "InvokeUserCode_TargetRpcImportantMessage__String__Color__Boolean")]
internal static class RenewalNoticePatch
{
  private static bool _failed;

  [HarmonyPrefix]
  private static void ReadMessage(NetworkReader reader)
  {
    Tracker tracker = Tracker.Current;
    if (_failed || tracker == null || !tracker.Ready || tracker.Exact) return;
    try
    {
      int position = reader.Position;
      string text;
      try
      {
        text = NetworkReaderExtensions.ReadString(reader);
      }
      finally
      {
        // Restoring the position lets the original handler read the same message.
        reader.Position = position;
      }
      tracker.OnImportantMessage(text);
    }
    catch (System.Exception exception)
    {
      // Set once and never cleared, so after one failure the patch stays off.
      _failed = true;
      Log.Error($"Respawn tracking stopped reading dungeon renewals: {exception}");
    }
  }
}
