using System;

namespace PocketCompendium.Core.Tracking;

/// <summary>
/// The game's clock on server time in seconds: a game day lasts 3600 seconds and a game hour 150.
/// </summary>
public static class GameClock
{
    public const double DaySeconds = 3600;
    public const double HourSeconds = 150;

    /// <summary>The hour of the day, 0 to 23 in server time.</summary>
    public static int Hour(double serverTime) => (int)Math.Floor((float)serverTime % DaySeconds / 2.5) / 60;

    /// <summary>Whether an hour falls in a window, which wraps midnight when its end comes first.</summary>
    public static bool IsHourBetween(int hour, int start, int end) =>
        start > end ? hour >= start || hour < end : hour >= start && hour < end;

    /// <summary>Whether a time falls in a window; a window from 0 to 0 is open all day.</summary>
    public static bool InWindow(double serverTime, int start, int end) =>
        (start == 0 && end == 0) || IsHourBetween(Hour(serverTime), start, end);

    /// <summary>
    /// The next moment a window is open, or null when a window that ends where it starts is never open.
    /// </summary>
    public static double? FirstOpen(double serverTime, int start, int end)
    {
        if (InWindow(serverTime, start, end)) { return serverTime; }
        // A window from an hour to the same non-zero hour is never open. The 0 to 0 case was
        // already accepted as open all day.
        if (start == end) { return null; }
        // Opens today at the start hour, or tomorrow if that moment has passed. For example, at
        // 4000 s with start 20, opening is 3600 + 20 × 150 = 6600.
        double day = Math.Floor(serverTime / DaySeconds) * DaySeconds;
        double open = day + start * HourSeconds;
        return open <= serverTime ? open + DaySeconds : open;
    }
}
