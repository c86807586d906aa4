using System.Globalization;
using System.Text.RegularExpressions;

namespace NorleRia.Helpers;

/// <summary>
/// Reads the host times a .nessus file carries: HOST_START / HOST_END as text
/// ("Thu Feb  2 10:34:49 2023") and HOST_START_TIMESTAMP / HOST_END_TIMESTAMP as Unix seconds.
/// </summary>
public static class NessusScanTime
{
    private static readonly string[] Formats = ["ddd MMM d HH:mm:ss yyyy", "ddd MMM dd HH:mm:ss yyyy"];

    /// <summary>The time in tag <paramref name="name"/>, else its _TIMESTAMP companion (local time); null when neither parses.</summary>
    public static DateTime? Read(Func<string, string?> tag, string name)
    {
        if (TryParse(tag(name), out DateTime parsed)) return parsed;
        if (long.TryParse(tag(name + "_TIMESTAMP"), NumberStyles.Integer, CultureInfo.InvariantCulture, out long seconds))
            try { return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime; }
            catch (ArgumentOutOfRangeException) { }
        return null;
    }

    /// <summary>Parses the text form; runs of spaces (the day is space-padded) count as one.</summary>
    public static bool TryParse(string? text, out DateTime value)
    {
        value = default;
        if (string.IsNullOrWhiteSpace(text)) return false;
        string s = Regex.Replace(text.Trim(), @"\s+", " ");
        return DateTime.TryParseExact(s, Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value)
            || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
    }
}
