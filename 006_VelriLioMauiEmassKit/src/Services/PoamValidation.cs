using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Post-upload validation checks and STIG Manager data updates: the STIG data update, the
/// risk check, the devices-affected match, the per-check predicates and the empty column counts.
///
/// <para>All functions in this class are pure: they mutate the supplied <see cref="PoamItem"/>
/// instances in place (that is the whole point) but do not touch the UI, do not do file I/O,
/// and do not call online.</para>
/// </summary>
public static class PoamValidation
{
    /// <summary>
    /// STIG Manager data check. For every POA&amp;M row: find the matching checklist rows by
    /// Security Checks, take Control / CCI / AP / Severity / SecurityCheckID from the first match,
    /// and write them into the corresponding <c>*FromStigs</c> / <c>SecurityCheckIdIncorrect</c>
    /// columns. Rows with no match get the &quot;No test result found with this vulnerability&quot; placeholder.
    /// </summary>
    /// <param name="items">The POA&amp;M rows to update (mutated in place).</param>
    /// <param name="checklistRows">Normalised checklist rows.</param>
    /// <param name="useRev5Ap">
    /// <c>true</c> to take the AP value from the checklist <c>Rev 5 AP</c> column
    /// instead of the <c>AP</c> column.
    /// </param>
    public static void UpdateStigData(IEnumerable<PoamItem> items,
                                      IReadOnlyList<ChecklistRuleRow> checklistRows,
                                      bool useRev5Ap)
    {
        // Materialised once so the three passes work on the same instances and a lazy source is
        // enumerated only once.
        List<PoamItem> rows = items.ToList();
        if (rows.Count == 0)
        {
            return;
        }

        // Defaults first — every row gets a value even if the match loop does not run.
        foreach (PoamItem item in rows)
        {
            // This placeholder text is the sentinel the predicates below compare against by exact
            // string, so any change must be made in all of them.
            item.OpenInTestResults = "No test result found with this vulnerability";
            item.ControlFromStigs = "No test result found with this vulnerability";
            item.CciFromStigs = "No test result found with this vulnerability";
            item.ApFromStigs = "No test result found with this vulnerability";
            item.SeverityFromStigs = "No test result found with this vulnerability";
            item.SecurityCheckIdIncorrect = "No test result found with this vulnerability";
        }

        // Risk check runs in its own loop before the STIG Manager data check.
        foreach (PoamItem item in rows)
        {
            ApplyRiskCheck(item);
        }

        // This return comes after the risk check, so risk results are always filled in. With no
        // checklist rows, the STIG columns keep the placeholder.
        if (checklistRows.Count == 0)
        {
            return;
        }

        var index = new SecurityCheckIndex(checklistRows);

        foreach (PoamItem item in rows)
        {
            IReadOnlyList<SecurityCheckMatch> matches = index.Match(item.SecurityChecks);
            if (matches.Count == 0)
            {
                continue;
            }

            SecurityCheckMatchKind kind = matches[0].Kind;
            // Field comparisons read from the first matched row.
            ChecklistRuleRow row = matches[0].Row;

            // A row counts as open if any matched row is open, but the "Yes" wording comes from
            // the first match's kind.
            item.OpenInTestResults = matches.Any(m => m.Row.Status == "Open")
                ? SecurityCheckIndex.DescribeYes(kind)
                : "No";

            item.ControlFromStigs = row.Control ?? string.Empty;
            item.CciFromStigs = row.Cci ?? string.Empty;
            // The ?? binds tighter than ?:, so each branch falls back to empty on its own.
            item.ApFromStigs = useRev5Ap ? row.Rev5Ap ?? string.Empty : row.Ap ?? string.Empty;
            // A null severity falls through the switch unchanged and ends up as empty.
            item.SeverityFromStigs = TranslateSeverity(row.Severity) ?? string.Empty;
            item.SecurityCheckIdIncorrect = SecurityCheckIndex.DescribeIdCorrectness(kind, row);
        }
    }

    /// <summary>
    /// Risk-rating consistency check. Every mismatch becomes one line in
    /// RiskCheckDetail. RiskCheck holds the count if any mismatches found,
    /// otherwise empty.
    /// </summary>
    private static void ApplyRiskCheck(PoamItem item)
    {
        IReadOnlyList<RiskMismatch> mismatches = PoamRiskRules.Check(
            item.RawSeverity,
            item.Severity,
            item.RelevanceOfThreat,
            item.Impact,
            item.Likelihood,
            item.ResidualRiskLevel,
            item.ResultingResidualRisk);

        // Both fields are cleared so results from an earlier run do not linger.
        if (mismatches.Count == 0)
        {
            item.RiskCheck = "";
            item.RiskCheckDetail = "";
            return;
        }

        item.RiskCheck = mismatches.Count == 1
            ? "1 mismatch"
            : $"{mismatches.Count} mismatches";
        // Gives one line per mismatch, e.g. "Impact: says Low, rules give High".
        item.RiskCheckDetail = string.Join(
            Environment.NewLine,
            mismatches.Select(m => $"{m.Field}: says {m.Actual}, rules give {m.Expected}"));
    }

    /// <summary>Severity translation: CAT I→High, CAT II→Moderate, CAT III→Low, Critical→Very High, Medium→Moderate; anything else passes through.</summary>
    public static string TranslateSeverity(string severity) => severity switch
    {
        "CAT I" => "High",
        "CAT II" => "Moderate",
        "CAT III" => "Low",
        "Critical" => "Very High",
        "Medium" => "Moderate",
        _ => severity,
    };

    /// <summary>
    /// Populate <see cref="PoamItem.DevicesAffectedMatchResults"/>: walk every checklist
    /// row that matched the POA&amp;M row's Security Checks, categorise its hostname as open
    /// vs. closed, then diff against the POA&amp;M Devices Affected list into
    /// Yes / No - ( Not In POAM ) host / ( Not Open in Results ) host / ( Result not Loaded ) host.
    /// </summary>
    public static void UpdateDevicesAffectedMatch(IEnumerable<PoamItem> items,
                                                   IReadOnlyList<ChecklistRuleRow> checklistRows)
    {
        // With no checklist rows, every item is left untouched, including any earlier match
        // results.
        if (checklistRows.Count == 0)
        {
            return;
        }

        var index = new SecurityCheckIndex(checklistRows);
        foreach (PoamItem item in items)
        {
            string securityChecks = item.SecurityChecks;
            string devicesAffected = item.DevicesAffected;
            // Rows skipped here keep whatever DevicesAffectedMatchResults they already held;
            // nothing is reset.
            if (string.IsNullOrWhiteSpace(securityChecks) || string.IsNullOrWhiteSpace(devicesAffected))
            {
                continue;
            }

            List<ChecklistRuleRow> matched = index.Match(securityChecks).Select(m => m.Row).ToList();
            if (matched.Count == 0)
            {
                item.DevicesAffectedMatchResults = "No test result found with this vulnerability";
                continue;
            }

            // A hostname written as "Name (DNS)" is offered both whole and as the bare name
            // before the parenthesis, so either form in the POA&M matches.
            static IEnumerable<string> ExpandHostnames(IEnumerable<ChecklistRuleRow> rows) =>
                rows.SelectMany(r =>
                    {
                        string host = r.Hostname ?? string.Empty;
                        int paren = host.IndexOf('(');
                        // Only a '(' after the first character splits the name; a leading '('
                        // keeps the host whole. For example, "db1(db1.local)" yields both
                        // "db1(db1.local)" and "db1".
                        return paren > 0 ? new[] { host, host[..paren].TrimEnd() } : new[] { host };
                    })
                    .Where(h => !string.IsNullOrWhiteSpace(h));

            List<string> openHosts = ExpandHostnames(matched.Where(r => r.Status == "Open")).Distinct().ToList();
            // A host that is open in any matched row is left out of the closed set, so one open
            // result outweighs closed results for the same host. This exclusion compares the raw
            // hostname ordinally, while the set operations below ignore case.
            List<string> closedHosts = ExpandHostnames(matched.Where(r => r.Status != "Open" && !openHosts.Contains(r.Hostname ?? string.Empty)))
                .Distinct().ToList();
            // Space is a separator too, so a POA&M entry "Name (DNS)" splits into "Name" and
            // "(DNS)". The bare-name expansion above exists so such entries can still match.
            List<string> deviceTokens = devicesAffected.Split(new[] { ',', ';', ' ', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => h.Trim()).ToList();
            // notInPoam holds open hosts missing from the POA&M, notOpen holds listed hosts that
            // are only closed, and resultNotLoaded holds listed hosts found in neither set.
            List<string> notInPoam = matched.Where(r => r.Status == "Open")
                .Select(r => ExpandHostnames(new[] { r }).ToList())
                .Where(forms => !forms.Any(h => deviceTokens.Contains(h, StringComparer.OrdinalIgnoreCase)))
                .SelectMany(forms => forms).Distinct().ToList();
            List<string> notOpen = deviceTokens.Intersect(closedHosts, StringComparer.OrdinalIgnoreCase).ToList();
            List<string> resultNotLoaded = deviceTokens.Except(openHosts.Concat(closedHosts), StringComparer.OrdinalIgnoreCase).ToList();

            // Hosts listed but absent from the results do not by themselves make the result "No".
            // For example, open {A}, closed {B} and Devices Affected "A, C" give "Yes", because C
            // lands only in resultNotLoaded.
            if (notInPoam.Count == 0 && notOpen.Count == 0)
            {
                item.DevicesAffectedMatchResults = "Yes";
                continue;
            }

            var sb = new System.Text.StringBuilder("No - ");
            if (openHosts.Count > 0)
            {
                // This line lists every open host from the results, not the POA&M tokens, so the
                // reader can compare the two.
                sb.Append("(Devices Affected) ").Append(string.Join(", ", openHosts)).Append('\n');
            }
            if (notInPoam.Count > 0)
            {
                sb.Append("(Not In POA&M) ").Append(string.Join(", ", notInPoam)).Append('\n');
            }
            if (notOpen.Count > 0)
            {
                sb.Append("(Not Open in Results) ").Append(string.Join(", ", notOpen)).Append('\n');
            }
            if (resultNotLoaded.Count > 0)
            {
                sb.Append("(Result not Loaded) ").Append(string.Join(", ", resultNotLoaded)).Append('\n');
            }
            // Each section ends with '\n', so the final newline is trimmed to avoid a blank
            // trailing line in the cell.
            item.DevicesAffectedMatchResults = sb.ToString().TrimEnd('\n');
        }
    }

    /// <summary>
    /// One predicate per check, so the UI highlighting and the error/warning counts share
    /// the same definition. Each check is gated on the POA&amp;M Status field reading "Ongoing".
    /// </summary>
    public static bool IsWrongControl(PoamItem item)
    {
        if (item.PoamStatus != "Ongoing")
        {
            return false;
        }

        // ApFromStigs is written together with ControlFromStigs, so the placeholder test on
        // Control covers AP too.
        if (string.IsNullOrEmpty(item.ControlFromStigs) ||
            item.ControlFromStigs == "No test result found with this vulnerability" ||
            string.IsNullOrEmpty(item.ApFromStigs) ||
            string.IsNullOrEmpty(item.ControlsAps))
        {
            return false;
        }

        HashSet<string> fromStigs = SplitSet(item.ControlFromStigs);
        HashSet<string> apFromStigs = SplitSet(item.ApFromStigs);
        // SetEquals ignores order and repeats. "AC-2;AC-2(1)" equals "AC-2(1); AC-2", but the
        // comparison is case-sensitive.
        var poamControlsAps = item.ControlsAps.Split(';').Select(c => c.Trim()).ToList();

        // The POA&M value is a semicolon-separated set. Wrong only when NEITHER the Control
        // nor the AP set equals the POA&M set.
        return !fromStigs.SetEquals(poamControlsAps) && !apFromStigs.SetEquals(poamControlsAps);
    }

    public static List<PoamItem> ItemsWrongControl(IEnumerable<PoamItem> items) =>
        items.Where(IsWrongControl).ToList();

    /// <summary>
    /// Empty entries are kept, so a trailing ';' adds "" to the set and must be mirrored on the
    /// POA&amp;M side to match.
    /// </summary>
    private static HashSet<string> SplitSet(string value) =>
        value.Split(';')
             .Select(c => c.Trim())
             .ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// SeverityFromStigs holds the translated wording (e.g. "Moderate"), so RawSeverity must use
    /// the same wording to count as correct.
    /// </summary>
    public static bool IsWrongSeverity(PoamItem item) =>
        item.PoamStatus == "Ongoing" &&
        item.SeverityFromStigs != "No test result found with this vulnerability" &&
        !string.IsNullOrEmpty(item.SeverityFromStigs) &&
        item.SeverityFromStigs != item.RawSeverity;

    public static List<PoamItem> ItemsWrongSeverity(IEnumerable<PoamItem> items) =>
        items.Where(IsWrongSeverity).ToList();

    public static List<PoamItem> ItemsNotOpenInFindings(IEnumerable<PoamItem> items) =>
        items.Where(item => item.PoamStatus == "Ongoing" && item.OpenInTestResults == "No").ToList();

    public static List<PoamItem> ItemsNotFoundInFindings(IEnumerable<PoamItem> items) =>
        items.Where(item => item.PoamStatus == "Ongoing" && item.OpenInTestResults == "No test result found with this vulnerability").ToList();

    // An ongoing POA&M the STIG doesn't confirm — either an explicit "No" (matched rows
    // exist but none are open) or the "No test result found" placeholder (nothing matched at
    // all).
    public static bool IsOngoingNotInScan(PoamItem item) =>
        item.PoamStatus == "Ongoing"
        && (item.OpenInTestResults == "No" || item.OpenInTestResults == "No test result found with this vulnerability");

    public static List<PoamItem> ItemsOngoingNotInScan(IEnumerable<PoamItem> items) =>
        items.Where(IsOngoingNotInScan).ToList();

    /// <summary>
    /// Empty results, from rows skipped by the match, are not flagged.
    /// </summary>
    public static bool IsWrongDevicesAffected(PoamItem item) =>
        item.PoamStatus == "Ongoing"
        && item.DevicesAffectedMatchResults != "Yes"
        && item.DevicesAffectedMatchResults != "No test result found with this vulnerability"
        && !string.IsNullOrEmpty(item.DevicesAffectedMatchResults);

    public static List<PoamItem> ItemsWrongDevicesAffected(IEnumerable<PoamItem> items) =>
        items.Where(IsWrongDevicesAffected).ToList();

    /// <summary>
    /// Groups the ongoing rows by (Vuln ID, ControlsAps) and returns every row of each
    /// group that has more than one member.
    /// </summary>
    public static List<PoamItem> ItemsDuplicate(IEnumerable<PoamItem> items,
                                                 IReadOnlyList<ChecklistRuleRow> checklistRows)
    {
        var index = new SecurityCheckIndex(checklistRows);

        // Vuln ID key: the first matched checklist row's Vuln ID, else its rule ID base,
        // else the rule ID base of the Security Checks text, else the text itself.
        var enriched = items
            .Where(item => item.PoamStatus == "Ongoing")
            .Select(item =>
            {
                string securityChecks = item.SecurityChecks;
                IReadOnlyList<SecurityCheckMatch> matches = index.Match(securityChecks);
                ChecklistRuleRow? row = matches.Count > 0 ? matches[0].Row : null;
                // ?? tests only for null, so an empty VulnId becomes the key rather than falling
                // back.
                string vulnId = row?.VulnId
                    ?? SecurityCheckIndex.RuleIdBase(row?.RuleId)
                    ?? SecurityCheckIndex.RuleIdBase(securityChecks)
                    ?? securityChecks
                    ?? string.Empty;
                return new { Item = item, Key = vulnId };
            })
            .ToList();

        // Null and empty ControlsAps fall into the same group. Keys compare exactly, including
        // case and spacing.
        return enriched
            .GroupBy(x => new { x.Key, ControlsAps = x.Item.ControlsAps ?? string.Empty })
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .Select(x => x.Item)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Unlike the other checks, this one is not gated on "Ongoing". Any value other than the two
    /// strings, empty included, counts as incorrect.
    /// </summary>
    public static bool IsSecurityCheckIncorrect(PoamItem item)
    {
        return item.SecurityCheckIdIncorrect != "No test result found with this vulnerability" && item.SecurityCheckIdIncorrect != "No";
    }

    public static List<PoamItem> ItemsSecurityCheckIncorrect(IEnumerable<PoamItem> items) =>
        items.Where(IsSecurityCheckIncorrect).ToList();

    /// <summary>
    /// True when an "Ongoing" row has any of these fields empty: SecurityChecks,
    /// Control Vulnerability Description, Raw Severity, Controls/APs, Office/Org,
    /// Identification Source.
    /// </summary>
    public static bool HasEmptyRequiredField(PoamItem item) =>
        item.PoamStatus == "Ongoing" &&
        (string.IsNullOrWhiteSpace(item.SecurityChecks)
         || string.IsNullOrWhiteSpace(item.ControlVulnerabilityDescription)
         || string.IsNullOrWhiteSpace(item.RawSeverity)
         || string.IsNullOrWhiteSpace(item.ControlsAps)
         || string.IsNullOrWhiteSpace(item.OfficeOrg)
         || string.IsNullOrWhiteSpace(item.IdentificationSource));

    public sealed record EmptyColumnCounts(
        int SecurityChecks,
        int VulnerabilityDescription,
        int RawSeverity,
        int ControlsAps,
        int OfficeOrg,
        int IdentificationSource)
    {
        /// <summary>
        /// Counts empty cells, not rows. One row with two empty fields adds 2 to the total.
        /// </summary>
        public int Total => SecurityChecks + VulnerabilityDescription + RawSeverity
            + ControlsAps + OfficeOrg + IdentificationSource;
    }

    /// <summary>
    /// Uses the same whitespace rule and "Ongoing" gate as HasEmptyRequiredField, so Total is above
    /// zero exactly when some row is flagged there.
    /// </summary>
    public static EmptyColumnCounts CountEmptyColumns(IEnumerable<PoamItem> items)
    {
        List<PoamItem> ongoing = items.Where(item => item.PoamStatus == "Ongoing").ToList();
        return new EmptyColumnCounts(
            ongoing.Count(i => string.IsNullOrWhiteSpace(i.SecurityChecks)),
            ongoing.Count(i => string.IsNullOrWhiteSpace(i.ControlVulnerabilityDescription)),
            ongoing.Count(i => string.IsNullOrWhiteSpace(i.RawSeverity)),
            ongoing.Count(i => string.IsNullOrWhiteSpace(i.ControlsAps)),
            ongoing.Count(i => string.IsNullOrWhiteSpace(i.OfficeOrg)),
            ongoing.Count(i => string.IsNullOrWhiteSpace(i.IdentificationSource)));
    }
}
