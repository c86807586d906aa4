using System.Text.RegularExpressions;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The eMASS security-control identifier format shared by the Controls field and the
/// Assessment Procedures field.
/// </summary>
public static partial class PoamControlFormat
{
    /// <summary>
    /// One control identifier or AP code in the eMASS format - a two-letter family, a hyphen and a
    /// number ("AC-2"), followed by any lowercase letters, parentheticals or ".1" sub-parts
    /// ("PE-13a", "AC-2(3)", "AC-2 (a)", "AC-2.1").
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z]{2}-\d+(?:[a-z]|\s*\([0-9A-Za-z]+\)|\.[0-9A-Za-z]+)*$", RegexOptions.CultureInvariant)]
    private static partial Regex ControlOrAp();

    /// <summary>The identifiers loaded from the catalog, compared case-insensitively.</summary>
    public static IReadOnlySet<string> Catalog { get; private set; } =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The characters that separate entries in a Controls or Assessment Procedures value.</summary>
    internal static readonly char[] EntrySeparators = [';', ',', '\n', '\r'];

    /// <summary>Loads the identifiers a catalog parse recognized, for the lifetime of the app.</summary>
    public static void UseCatalog(IEnumerable<string> identifiers)
    {
        // A null sequence throws here, before the current catalog is replaced, so a failed call
        // leaves the previous set in place.
        ArgumentNullException.ThrowIfNull(identifiers);
        // The whole set is swapped in one assignment rather than edited, so a reader never sees a
        // half-loaded catalog; blank entries are dropped and the rest trimmed so lookups match
        // trimmed input.
        Catalog = new HashSet<string>(
            identifiers.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()),
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>True when one entry is a control identifier or AP code - exact catalog member first,
    /// then well-formedness alone.</summary>
    public static bool IsControlOrAp(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return false;
        var t = value.Trim();
        // The catalog is checked first, so a listed identifier is accepted even when it does not
        // fit the pattern.
        return Catalog.Contains(t) || ControlOrAp().IsMatch(t);
    }

    /// <summary>Keeps only the identifiers/AP codes from <paramref name="value"/>, joined with "; ",
    /// or returns null if nothing survives. Entries are separated by semicolons/commas/line breaks.</summary>
    public static string? KeepOnly(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;

        // Blank pieces from doubled separators or "\r\n" pairs are dropped, so "AC-2;;\r\nPE-13a"
        // keeps two entries.
        var kept = value.Split(EntrySeparators, StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Trim())
            .Where(IsControlOrAp)
            .ToList();

        // Entries are rejoined with "; " whatever separator the input used, so "AC-2,PE-13a"
        // becomes "AC-2; PE-13a".
        return kept.Count == 0 ? null : string.Join("; ", kept);
    }

    /// <summary>For a Controls fix whose source is the Assessment Procedures field: hand over the whole
    /// trimmed value only when every non-blank, trimmed <see cref="EntrySeparators"/>-separated entry is
    /// itself well-formed; otherwise fall back to <see cref="KeepOnly"/>'s filtering. A blank source
    /// yields null.</summary>
    public static string? CopyFromPoam(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;

        // Entries are trimmed before the length test, so a whitespace-only piece between
        // separators is not counted as an entry.
        var entries = value.Split(EntrySeparators, StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Trim())
            .Where(t => t.Length > 0)
            .ToList();

        // A single malformed entry is enough to switch to filtering, which drops it and normalizes
        // the separators of the rest.
        if (entries.Count == 0 || !entries.All(IsControlOrAp))
            return KeepOnly(value);

        // When every entry passes, the original separators and spacing are kept and only the outer
        // whitespace is trimmed.
        return value.Trim();
    }

    /// <summary>The trimmed, non-blank entries of a Controls or Assessment Procedures value.</summary>
    public static IReadOnlyList<string> Entries(string? value) =>
        (value ?? string.Empty).Split(EntrySeparators, StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Trim()).Where(t => t.Length > 0).ToList();

    /// <summary>A control with no AP part: "SI-2" or "SI-02", not "SI-02a" or "SI-02.1".</summary>
    public static bool IsBareControl(string value) => BareControl().IsMatch(value.Trim());

    [GeneratedRegex(@"^[A-Za-z]{2}-\d+(?:\s*\([0-9A-Za-z]+\))?$", RegexOptions.CultureInvariant)]
    private static partial Regex BareControl();

    /// <summary>Whether the value lists any of <paramref name="identifiers"/>, ignoring case.</summary>
    public static bool ListsAny(string? value, IReadOnlyList<string> identifiers) =>
        Entries(value).Any(e => identifiers.Contains(e, StringComparer.OrdinalIgnoreCase));
}
