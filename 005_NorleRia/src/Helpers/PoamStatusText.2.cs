/*
 * Builds and takes apart status strings of the form "base - note", where the note comes from a
 * PoamAgingRules verdict; BaseOf strips the note so IsNotOnPoam compares only the base text.
 */
namespace NorleRia.Helpers;

public static class PoamStatusText
{
    public const string NoPoamLoaded = "No POA&M Loaded";
    public const string NotOnPoam = "Not on POA&M";
    public const string RequiredNote = "POA&M required";
    public const string NotRequiredNote = "not required yet";
    private const string Separator = " - ";

    public static string Compose(string baseStatus, string agingVerdict)
    {
        // A blank base status becomes "No POA&M Loaded", and an empty or unknown verdict leaves
        // the base without a note.
        var baseText = string.IsNullOrWhiteSpace(baseStatus) ? NoPoamLoaded : baseStatus.Trim();
        var note = (agingVerdict ?? "").Trim() switch
        {
            PoamAgingRules.Required => RequiredNote,
            PoamAgingRules.NotRequired => NotRequiredNote,
            _ => null,
        };
        return note is null ? baseText : $"{baseText}{Separator}{note}";
    }

    public static string BaseOf(string text)
    {
        var t = (text ?? "").Trim();
        foreach (var note in new[] { RequiredNote, NotRequiredNote })
        {
            var suffix = Separator + note;
            // The match ignores case, so a note in other casing is still stripped; at most one
            // note is removed.
            if (t.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return t[..^suffix.Length].TrimEnd();
        }
        return t;
    }

    public static bool IsNotOnPoam(string text) =>
        string.Equals(BaseOf(text), NotOnPoam, StringComparison.OrdinalIgnoreCase);
}
