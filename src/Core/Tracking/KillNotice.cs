using System;
using System.Text;
using HarmonyLib;
using Il2CppMirror;
using Il2CppInterop.Runtime;

namespace PocketCompendium.Core.Tracking;

/// <summary>
/// Reads kill messages among the info messages the server sends the player. The patch below peeks at
/// each message and puts the reader back where it was, so the game still reads it as usual.
/// </summary>
public static class KillNotice
{
    private const string Slain = " has slain [[entity:";
    private const string End = "]].";

    /// <summary>The name behind a kill message, null for any other message.</summary>
    public static string SlainName(string message)
    {
        if (message == null || !message.EndsWith(End, StringComparison.Ordinal)) { return null; }
        // The last marker is used. Position 0 is rejected because a killer's name must come before
        // it.
        int at = message.LastIndexOf(Slain, StringComparison.Ordinal);
        if (at <= 0) { return null; }
        int start = at + Slain.Length;
        int length = message.Length - End.Length - start;
        if (length <= 0) { return null; }
        try
        {
            // The name is carried as Base64 of UTF-8 text; malformed text yields null rather than
            // an error.
            return Encoding.UTF8.GetString(Convert.FromBase64String(message.Substring(start, length)));
        }
        catch (FormatException)
        {
            return null;
        }
    }
}

[HarmonyPatch(typeof(Il2Cpp.PlayerChat), "InvokeUserCode_TargetShowInfoMessage__String")]
internal static class KillNoticePatch
{
    private static bool _failed;

    [HarmonyPrefix]
    private static void ReadMessage(NetworkReader reader)
    {
        Tracker tracker = Tracker.Current;
        // Nothing is read once reading has failed, or while the tracker is not ready or already
        // exact.
        if (_failed || tracker == null || !tracker.Ready || tracker.Exact) { return; }
        try
        {
            // The position is restored even if ReadString throws, so the game's own handler reads
            // the message from its start.
            int at = reader.Position;
            string message;
            try { message = reader.ReadString(); }
            finally { reader.Position = at; }
            tracker.OnInfoMessage(message);
        }
        catch (Exception error)
        {
            // The first failure stops reading for the rest of the session, so the error is logged
            // only once.
            _failed = true;
            Log.Error($"Respawn tracking stopped reading kill notices: {error}");
        }
    }
}
