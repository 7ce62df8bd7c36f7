using System.Net.Http;
using PocketCompendium.Core.Settings;

namespace PocketCompendium.Core.Feedback;

/// <summary>
/// Asks the mod's download site, once and off the main thread, which version is the newest. Until it
/// knows, and whenever it cannot tell, NewerVersionOut stays false.
/// </summary>
public static class UpdateCheck
{
    private static volatile bool _newer;

    public static bool NewerVersionOut => _newer;

    /// <summary>The address answers with the newest version's number as plain text.</summary>
    public static void Start(string version)
    {
        var address = new SettingsPage("Updates", "Updates")
            .Stored("LatestVersionAddress", "https://guide-site.example/mods/pocket-compendium/latest.txt").Value;
        _newer = false;
        Task.Run(async () =>
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
                var latest = (await client.GetStringAsync(address)).Trim();
                _newer = Version.TryParse(latest, out var newest) && Version.TryParse(version, out var own) && newest > own;
            }
            catch (Exception error) when (error is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
            {
                Log.Warning($"Could not tell whether a newer version is out: {error.Message}");
            }
        });
    }
}
