using System;
using System.Globalization;
using UnityEngine.EventSystems;

/// <summary>
/// Helpers for the game's screens: the pointer over UI, and large numbers shown short ("12.5K", "3.2M").
/// </summary>
public static class Utils
{
    private static readonly string[] suffixes = { "", "K", "M", "B", "T" };

    /// <summary>True when the pointer is over a UI object of the event system.</summary>
    public static bool IsUIObject(EventSystem current)
    {
        return current != null && current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Divides the value by 1000 until it is below 1000, puts that in scaled and returns the unit:
    /// "", K, M, B, T, then aa, ab, ... for each further thousand.
    /// </summary>
    public static string GetFormattedValue(double value, ref double scaled)
    {
        int unit = 0;
        scaled = value;
        while (Math.Abs(scaled) >= 1000d) {
            scaled /= 1000d;
            unit++;
        }
        if (unit < suffixes.Length) {
            return suffixes[unit];
        }
        int n = unit - suffixes.Length;
        return new string(new[] { (char)('a' + n / 26 % 26), (char)('a' + n % 26) });
    }

    /// <summary>The value rounded to the given number of significant digits, with its unit: 1234567 and 3 give "1.23M".</summary>
    public static string FormatSigDigits(double value, int digits)
    {
        if (value != 0d) {
            double magnitude = Math.Pow(10d, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - digits);
            value = Math.Round(value / magnitude) * magnitude;
        }
        double scaled = value;
        string unit = GetFormattedValue(value, ref scaled);
        int integerDigits = scaled == 0d ? 1 : (int)Math.Floor(Math.Log10(Math.Abs(scaled))) + 1;
        int decimals = Math.Max(0, digits - integerDigits);
        string format = decimals > 0 ? "0." + new string('#', decimals) : "0";
        return scaled.ToString(format, CultureInfo.InvariantCulture) + unit;
    }
}
