namespace NorleRia.Helpers;

/// <summary>
/// One ordering for displayed values: numbers by value (so "80" comes before "443"), then text
/// case-insensitively, blanks last; equal-looking values are tied by ordinal order so the result
/// never depends on input order.
/// </summary>
public static class StableOrder
{
    public static IComparer<string> Values { get; } = Comparer<string>.Create(Compare);

    /// <summary>The distinct values (case-insensitively, first spelling kept), in <see cref="Values"/> order; nulls count as blank.</summary>
    public static List<string> SortedDistinct(IEnumerable<string?> values) =>
        values.Select(v => v ?? "").Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(v => v, Values).ToList();

    /// <summary>A plugin id's number, for numeric ordering; ids that aren't numbers sort last.</summary>
    public static long PluginNumber(string id) =>
        long.TryParse(id?.Trim(), out long n) ? n : long.MaxValue;

    private static int Compare(string? a, string? b)
    {
        a ??= ""; b ??= "";
        if (a.Length == 0 || b.Length == 0) return (a.Length == 0).CompareTo(b.Length == 0);
        bool an = double.TryParse(a, out double x), bn = double.TryParse(b, out double y);
        int c = an && bn ? x.CompareTo(y) : an != bn ? (an ? -1 : 1) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        return c != 0 ? c : string.CompareOrdinal(a, b);
    }
}
