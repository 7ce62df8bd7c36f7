using System.Collections.Generic;
using System.Globalization;

namespace PocketCompendium.Features.BestiaryPages.Skills;

// How numbers and damage types read in the skill texts.
internal static class SkillText
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>With thousands grouped and at most two decimals: 1800 reads "1,800".</summary>
    public static string Number(double value) => value.ToString("#,0.##", Invariant);

    /// <summary>A fraction as a percentage: 0.0005 reads "0.05%", 0.9 reads "90%".</summary>
    public static string Percent(double fraction) => (fraction * 100.0).ToString("0.##", Invariant) + "%";

    /// <summary>The damage type, Physical when it is empty or missing.</summary>
    public static string DamageType(string? type) => string.IsNullOrEmpty(type) ? "Physical" : type;

    public static string Seconds(double seconds) => Number(seconds) + " s";

    public static string Yards(double yards) => Number(yards) + " yd";

    /// <summary>"2 to 4 s", or "2 s" when both ends are the same.</summary>
    public static string Range(double min, double max, string unit) =>
        min == max ? $"{Number(min)} {unit}" : $"{Number(min)} to {Number(max)} {unit}";

    /// <summary>"a", "a and b", "a, b and c".</summary>
    public static string JoinAnd(IReadOnlyList<string> items) => items.Count switch
    {
        0 => "",
        1 => items[0],
        _ => string.Join(", ", System.Linq.Enumerable.Take(items, items.Count - 1)) + " and " + items[^1],
    };
}
