/*
 * Pairs a base value with a per-level bonus, set through the properties or the two-argument
 * constructor; the empty constructor leaves both at zero.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using Il2Cpp;
using MelonLoader;
using PocketCompendium.Core;

namespace PocketCompendium.Features.BestiaryPages.Skills;

internal sealed class LinearValue
{
    public double base_value { get; set; }
    public double bonus_per_level { get; set; }

    public LinearValue() { }
    public LinearValue(double baseValue, double bonusPerLevel)
    {
        base_value = baseValue;
        bonus_per_level = bonusPerLevel;
    }
}
