using System;

namespace NorleRia.Helpers;

/// <summary>
/// Composes the STATUS_on_POAM cell text: the finding's POA&amp;M status with the aging verdict folded in, so a
/// reviewer does not have to cross-reference a second column:
///
///     Not on POA&amp;M - POA&amp;M required
///     Not on POA&amp;M - not required yet
///
/// The aging rule lives in <see cref="PoamAgingRules"/>; this class owns only the text composition so the rule
/// stays pure (no strings) and the convention stays in one place for every caller that writes the cell.
///
/// A bare status (no suffix) appears when aging was not evaluated (disabled / non-aging severity / unknown day
/// count). A blank status becomes <see cref="NoPoamLoaded"/>.
/// </summary>
public static class PoamStatusText
{
    /// <summary>Bare status with no POA&amp;M loaded: nothing was consulted.
    /// Distinct from <see cref="NotOnPoam"/> (which asserts an evaluation that found nothing).</summary>
    public const string NoPoamLoaded = "No POA&M Loaded";

    /// <summary>The evaluated-and-absent status.</summary>
    public const string NotOnPoam = "Not on POA&M";
    /// <summary>
    /// BaseOf strips exactly these texts after the separator, so changing them leaves earlier
    /// composed cells unparsed.
    /// </summary>
    public const string RequiredNote = "POA&M required";
    public const string NotRequiredNote = "not required yet";
    private const string Separator = " - ";

    /// <summary>
    /// Joins the status with the aging verdict. A blank status becomes <see cref="NoPoamLoaded"/>.
    /// Null/blank/unknown aging verdict => bare status (same column, nothing more to say).
    /// </summary>
    public static string Compose(string? baseStatus, string? agingVerdict)
    {
        string status = string.IsNullOrWhiteSpace(baseStatus) ? NoPoamLoaded : baseStatus.Trim();
        // The match is case-sensitive: "yes" or "" yields no note.
        string? note = (agingVerdict ?? "").Trim() switch
        {
            PoamAgingRules.Required   => RequiredNote,
            PoamAgingRules.NotRequired => NotRequiredNote,
            _ => null,
        };
        // Example: ("Not on POA&M", "Yes") gives "Not on POA&M - POA&M required"; (null, "No")
        // gives "No POA&M Loaded - not required yet".
        return note is null ? status : status + Separator + note;
    }

    /// <summary>
    /// The bare status part of a STATUS_on_POAM cell value, with any " - POA&amp;M required" / " - not required
    /// yet" suffix stripped. Used wherever a caller needs to compare/act on the status itself; the inverse of
    /// <see cref="Compose"/>.
    /// </summary>
    public static string BaseOf(string? text)
    {
        string t = (text ?? "").Trim();
        foreach (string note in new[] { RequiredNote, NotRequiredNote })
        {
            string suffix = Separator + note;
            // The match is case-insensitive and only one suffix is removed. TrimEnd drops spaces
            // left before the separator.
            if (t.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return t[..^suffix.Length].TrimEnd();
        }
        // Blank input stays "" here, unlike Compose, which maps blank to NoPoamLoaded.
        return t;
    }

    /// <summary>True when the cell's bare status, after stripping any aging note, is the evaluated-and-absent
    /// status.</summary>
    public static bool IsNotOnPoam(string? text) =>
        string.Equals(BaseOf(text), NotOnPoam, StringComparison.OrdinalIgnoreCase);
}
