using MelonLoader;

namespace PocketCompendium.Core;

// Into MelonLoader's log, which the problem report asks the player to attach.
internal static class Log
{
    public static void Info(string message) => MelonLogger.Msg(message);
    public static void Warning(string message) => MelonLogger.Warning(message);
    public static void Error(string message) => MelonLogger.Error(message);
}
