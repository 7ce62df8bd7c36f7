using System.Globalization;

namespace PocketCompendium.Features.BossSkills.Model;

/// <summary>
/// Every number the timer shows, formatted once. Four characters, always: seconds shorter than that gain a leading
/// non-breaking space, so <c>for 12.1s</c> and <c>for  0.2s</c> hold their place. Without it the panel's edge jumps
/// every half second as the value slides under the right-aligned name.
/// </summary>
public static class Readout
{
    const char Pad = '\u00A0';
    const int Columns = 4;

    public static string Seconds(double seconds) => Number(seconds) + "s";

    // An interval shows its whole span - every moment inside it, so the arrival never surprises - and the estimate
    // is marked apart with a leading ~, the way "10-12" is always exact but "~100" is not.
    public static string Span(double from, double to, bool approximate = false) => (approximate ? "~" : "") + "in " + Number(from) + "-" + Number(to) + "s";

    // The edge of a lock the boss will hold longer if struck: up to this long, more if struck often. Same ~ language.
    public static string UpTo(double seconds, bool approximate = false) => (approximate ? "~" : "") + "≤ " + Number(seconds) + "s";

    static string Number(double seconds)
    {
        // A moment that has already passed reads 0.0, never a negative number.
        if (seconds < 0) seconds = 0;
        // Invariant culture keeps a dot as the decimal point in every locale, so the character
        // count never varies.
        string text = seconds.ToString("0.0", CultureInfo.InvariantCulture);
        // For example, 0.2 gains one pad to fill four columns and 12.1 is left as is. 123.4 runs
        // five wide, because nothing trims it.
        return text.Length < Columns ? new string(Pad, Columns - text.Length) + text : text;
    }
}
