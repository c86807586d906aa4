using System.Text.RegularExpressions;
using VelriLio.Maui.EmassKit.Abstractions;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// ID-first lookup of checklist rules for the Test Results "Security Check" column.
/// A Security Check cell can list several IDs (newline-, semicolon- or comma-separated), so
/// <see cref="Match"/> combines the matches of each token when the whole cell matches nothing.
///
/// Also checks for a RuleID from a PREVIOUS STIG revision (same base ID, e.g. SV-263047r911265_rule
/// vs SV-263047r959077_rule). Those aren't exact RuleID matches, so they're reported separately
/// (kind <see cref="SecurityCheckMatchKind.RuleIdOlderRevision"/>).
/// Each match is tagged with what it matched on.
/// </summary>
public sealed class SecurityCheckIndex
{
    /// <summary>Newline is the canonical separator; commas/semicolons accepted for paste-from-spreadsheet safety.</summary>
    static readonly char[] TokenSeparators = ['\n', '\r', ';', ','];

    /// <summary>
    /// Splits a STIG RuleID like "SV-263047r911265_rule" into its base rule ("SV-263047", the
    /// cross-revision part) and the revision (r911265[.N]). Measure-based IDs like
    /// "CISC-ND-000135_00010" / "WN10-CC-000145.1" carry no revision suffix — RuleIdBase returns null
    /// for them, so they're only ever matched exactly.
    /// </summary>
    static readonly Regex RuleIdPattern = new(@"^(?<base>SV-\d+)r\d+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    readonly ILookup<string, ChecklistRuleRow> _byVulnId;
    readonly ILookup<string, ChecklistRuleRow> _byStigId;
    readonly ILookup<string, ChecklistRuleRow> _byRuleId;
    readonly ILookup<string, ChecklistRuleRow> _byRuleBase;

    /// <summary>Builds case-insensitive lookups by VulnId, StigId, RuleID and RuleID base; rows with an empty key are skipped.</summary>
    public SecurityCheckIndex(IReadOnlyList<ChecklistRuleRow> rows)
    {
        // IDs can repeat across rows, so every hit bucket is a list, not one row.
        _byVulnId = rows.Where(r => !string.IsNullOrEmpty(r.VulnId)).ToLookup(r => r.VulnId, StringComparer.OrdinalIgnoreCase);
        _byStigId = rows.Where(r => !string.IsNullOrEmpty(r.StigId)).ToLookup(r => r.StigId, StringComparer.OrdinalIgnoreCase);
        _byRuleId = rows.Where(r => !string.IsNullOrEmpty(r.RuleId)).ToLookup(r => r.RuleId, StringComparer.OrdinalIgnoreCase);
        // Rows whose RuleID has no SV-style revision suffix are left out here, so they can only
        // match exactly, never as an older revision.
        _byRuleBase = rows.Select(r => (Base: RuleIdBase(r.RuleId), Row: r)).Where(x => x.Base != null).ToLookup(x => x.Base!, x => x.Row, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The base rule ("SV-263047") of an SV-style RuleID, or null if it has no recognizable revision suffix.</summary>
    public static string? RuleIdBase(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        // The pattern is anchored at the start and the input is trimmed first, so a leading space
        // does not hide the base; anything after the revision digits, like "_rule", is ignored.
        var m = RuleIdPattern.Match(id.Trim());
        return m.Success ? m.Groups["base"].Value : null;
    }

    /// <summary>
    /// Returns an empty list for null, blank or unmatched input, never null; results are in lookup
    /// order, grouped per token.
    /// </summary>
    public IReadOnlyList<SecurityCheckMatch> Match(string? securityCheck)
    {
        if (string.IsNullOrWhiteSpace(securityCheck))
        {
            return [];
        }

        // Prefer the whole cell: compound values like "SV-263047r959077_rule; SV-264812r959076_rule"
        // must not be split when the full string is a checklist key.
        var trimmed = securityCheck.Trim();
        var wholeMatch = MatchSingle(trimmed);
        if (wholeMatch.Count > 0)
        {
            return wholeMatch;
        }

        // This is reached only when the whole cell matched nothing; TrimEntries means "A; B"
        // yields "A" and "B" without stray spaces.
        var tokens = trimmed.Split(TokenSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // A single token that is the same text as the whole cell already failed, so it is not
        // looked up again.
        if (tokens.Length == 0 || (tokens.Length == 1 && tokens[0] == trimmed))
        {
            return [];
        }

        var matches = new List<SecurityCheckMatch>();
        foreach (var token in tokens)
        {
            // Tokens are matched independently, so one cell can mix kinds, and a row hit by two
            // tokens appears twice.
            matches.AddRange(MatchSingle(token));
        }

        return matches;
    }

    /// <summary>
    /// The order is VulnId, then StigId, then exact RuleID, then RuleID base; the first kind with
    /// any hit wins, so later kinds are never consulted for that text.
    /// </summary>
    IReadOnlyList<SecurityCheckMatch> MatchSingle(string check)
    {
        List<SecurityCheckMatch> Tag(SecurityCheckMatchKind kind, List<ChecklistRuleRow> rows) =>
            rows.Select(r => new SecurityCheckMatch(kind, r)).ToList();

        var viaVulnId = _byVulnId[check].ToList();
        if (viaVulnId.Count > 0)
        {
            return Tag(SecurityCheckMatchKind.VulnId, viaVulnId);
        }

        var viaStigId = _byStigId[check].ToList();
        if (viaStigId.Count > 0)
        {
            return Tag(SecurityCheckMatchKind.StigId, viaStigId);
        }

        var viaRuleId = _byRuleId[check].ToList();
        if (viaRuleId.Count > 0)
        {
            return Tag(SecurityCheckMatchKind.RuleIdExact, viaRuleId);
        }

        // The base lookup runs only after an exact RuleID miss, so a current RuleID is never
        // reported as an older revision; any other revision of the same base falls here, whether
        // newer or older.
        var baseId = RuleIdBase(check);
        if (baseId is not null)
        {
            var viaBase = _byRuleBase[baseId].ToList();
            if (viaBase.Count > 0)
            {
                return Tag(SecurityCheckMatchKind.RuleIdOlderRevision, viaBase);
            }
        }

        return [];
    }

    /// <summary>The "Security Check ID Incorrect?" column text for the first match.</summary>
    public static string DescribeIdCorrectness(SecurityCheckMatchKind kind, ChecklistRuleRow firstMatch) => kind switch
    {
        SecurityCheckMatchKind.VulnId => "",
        SecurityCheckMatchKind.RuleIdOlderRevision => $"Yes - RuleID from a previous STIG version/release (current: {firstMatch.RuleId})",
        _ => "No",
    };

    /// <summary>The "Description Matches" / "URL Matches" column text for a match.</summary>
    public static string DescribeYes(SecurityCheckMatchKind kind) =>
        kind == SecurityCheckMatchKind.RuleIdOlderRevision ? "Yes (older RuleID)" : "Yes";

    /// <summary>
    /// Short label for a match kind; an unknown kind gives an empty string.
    /// </summary>
    public static string KindLabel(SecurityCheckMatchKind kind) => kind switch
    {
        SecurityCheckMatchKind.VulnId => "VulnID",
        SecurityCheckMatchKind.StigId => "STIGID",
        SecurityCheckMatchKind.RuleIdExact => "RuleID",
        SecurityCheckMatchKind.RuleIdOlderRevision => "RuleID (older revision)",
        _ => "",
    };
}
