using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;
using System.Text.RegularExpressions;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// <para>
/// Open POA&amp;M items that look wrong against the loaded scans, and the fix that puts them right.
/// </para>
/// <para>
/// Evaluate names what looks wrong and, where it can, states the fix as a before/after the user
/// accepts; <see cref="Apply"/> writes an accepted fix onto its item. A device scanned without working
/// credentials is reported without a fix.
/// </para>
/// </summary>
public static class PoamCorrections
{
    /// <summary>A milestone is flagged while it comes due within this many days.</summary>
    public const int ExpiringWithinDays = 30;

    /// <summary>A missing milestone is suggested this far out.</summary>
    public const int SuggestedMilestoneDays = 90;

    /// <summary>
    /// The value a closure is corrected to.
    /// </summary>
    public const string CloseProposal = "Completed (close the item: completion date today, open milestones completed)";

    /// <summary>
    /// Checks every Ongoing item. The checks against test results run only when checklist rows are
    /// loaded; the scan-quality and milestone checks run regardless.
    /// </summary>
    /// <param name="scannedHosts">The scan's word on each machine. Null skips the scan-quality check.</param>
    public static IReadOnlyList<PoamCorrection> Evaluate(
        IEnumerable<PoamUpdateItem> items,
        IReadOnlyList<ChecklistRuleRow> checklistRows,
        DateTime today,
        bool useMilestoneMissing = true,
        IReadOnlyList<ScannedHost>? scannedHosts = null)
    {
        ArgumentNullException.ThrowIfNull(items);

        var corrections = new List<PoamCorrection>();
        // With no checklist rows there is no index, so every test-result check is skipped for all
        // items.
        var index = checklistRows.Count > 0 ? new SecurityCheckIndex(checklistRows) : null;
        // Which scan sources were actually loaded, by each row's Source.
        var loadedScans = checklistRows
            .Select(r => (r.Source ?? string.Empty).Trim())
            .Where(v => v.Length > 0)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var hostQuality = BuildHostQuality(scannedHosts);

        foreach (var item in items)
        {
            // The status match ignores case here, but the row Status tests below compare "Open"
            // exactly.
            var ongoing = string.Equals(item.PoamStatus, "Ongoing", StringComparison.OrdinalIgnoreCase);

            if (ongoing && index is not null)
            {
                if (PoamCorrectionRules.CheckNotOpenInTestResults)
                {
                    var closure = NotOpenInTestResults(item, index);
                    if (closure is not null) corrections.Add(closure);
                }

                if (PoamCorrectionRules.CheckDevicesAffected)
                {
                    var devices = DevicesAffected(item, index);
                    if (devices is not null) corrections.Add(devices);
                }

                if (PoamCorrectionRules.CheckRawSeverity)
                {
                    var severity = RawSeverity(item, index);
                    if (severity is not null) corrections.Add(severity);
                }

                if (PoamCorrectionRules.CheckAbsentFromTestResults)
                {
                    var absent = AbsentFromTestResults(item, index, loadedScans);
                    if (absent is not null) corrections.Add(absent);
                }
            }

            if (ongoing && PoamCorrectionRules.CheckDeviceScanQuality)
            {
                var scanQuality = DeviceScanQuality(item, hostQuality);
                if (scanQuality is not null) corrections.Add(scanQuality);
            }

            if (ongoing)
            {
                // A missing milestone is reported only when the caller and the rule set both allow
                // it. Date checks for existing milestones are governed separately inside
                // Milestone.
                var milestone = Milestone(item, today, useMilestoneMissing && PoamCorrectionRules.CheckMilestonesPresent);
                if (milestone is not null) corrections.Add(milestone);
            }
        }

        return corrections;
    }

    /// <summary>
    /// Required fields that are missing, each with the file's own default proposed. The fix carries
    /// the field name and only the field name.
    /// </summary>
    public static IReadOnlyList<PoamCorrection> MissingFields(IEnumerable<PoamUpdateItem> items, PoamUpdateDefaults defaults)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(defaults);

        var corrections = new List<PoamCorrection>();
        foreach (var item in items)
        {
            foreach (var issue in PoamUpdateValidation.Validate(item))
            {
                // When the defaults hold nothing for this field, the correction is still reported,
                // but without a fix, so Apply returns false for it.
                var proposed = PoamDefaultsFill.DefaultFor(defaults, issue.Field);
                corrections.Add(new PoamCorrection(
                    item,
                    CorrectionKind.MissingRequiredField,
                    issue.Kind == PoamIssueKind.Advisory ? CorrectionSeverity.Info : CorrectionSeverity.Warning,
                    issue.Message,
                    proposed is null ? null : new PoamCorrectionFix(issue.Field, null, proposed, PoamFixConfidence.Suggested)));
            }
        }
        return corrections;
    }

    /// <summary>The items that have at least one correction, most severe first, then by POA&amp;M item id.</summary>
    public static IReadOnlyList<PoamUpdateItem> ItemsNeedingCorrection(IEnumerable<PoamCorrection> corrections) =>
        corrections
            .GroupBy(c => c.Item)
            .OrderByDescending(g => g.Max(c => c.Severity))
            .ThenBy(g => g.Key.PoamItemId, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.Key)
            .ToList();

    /// <summary>Every row that tests this POA&amp;M's controls is closed while the POA&amp;M is open.</summary>
    private static PoamCorrection? NotOpenInTestResults(PoamUpdateItem item, SecurityCheckIndex index)
    {
        if (string.IsNullOrWhiteSpace(item.SecurityChecks)) return null;

        var rows = index.Match(item.SecurityChecks).Select(m => m.Row).ToList();
        if (rows.Count == 0) return null; // nothing here to argue with
        // A single open row anywhere, on any host, is enough to keep the item open.
        if (rows.Any(r => r.Status == "Open")) return null; // genuinely open somewhere

        // What those rows actually say, so the report states how they are tested —
        // "no matching test result is open (all NotAFinding, Notapplicable)" — and the reader can tell
        // a clean pass from a row that was simply not applicable to the system.
        var statuses = rows
            .Select(r => r.Status)
            .Where(st => !string.IsNullOrWhiteSpace(st))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(st => st, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // An empty list happens when every matching row has a blank status.
        var evidence = statuses.Count == 0
            ? "No matching test result is open"
            : $"No matching test result is open (all {string.Join(", ", statuses)})";

        return new PoamCorrection(
            item,
            CorrectionKind.NotOpenInTestResults,
            CorrectionSeverity.Error,
            evidence,
            new PoamCorrectionFix("POA&M Status", item.PoamStatus, CloseProposal, PoamFixConfidence.Derived));
    }

    /// <summary>
    /// The POA&amp;M's own identification source was loaded, yet no result in the loaded scans tests
    /// its controls at all.
    /// <para>
    /// Silent when no scan source was loaded, or when the item's source is not among the loaded ones:
    /// a scan that was never loaded is no evidence either way.
    /// </para>
    /// </summary>
    private static PoamCorrection? AbsentFromTestResults(
        PoamUpdateItem item,
        SecurityCheckIndex index,
        HashSet<string> loadedScans)
    {
        // Nothing scanned, nothing to be absent from — stay silent.
        if (loadedScans.Count == 0) return null;

        if (string.IsNullOrWhiteSpace(item.SecurityChecks)) return null;

        var source = (item.IdentificationSourceDetails ?? string.Empty).Trim();

        // The item's source must equal a loaded Source after trimming, ignoring case; otherwise
        // its absence proves nothing.
        if (source.Length == 0 || !loadedScans.Contains(source)) return null;

        // Any match at all, whatever its status, counts as present.
        if (index.Match(item.SecurityChecks).Any()) return null; // present in the loaded scans

        return new PoamCorrection(
            item,
            CorrectionKind.AbsentFromTestResults,
            CorrectionSeverity.Error,
            $"No {source} result for {item.SecurityChecks} anywhere in the loaded scans",
            new PoamCorrectionFix("POA&M Status", item.PoamStatus, CloseProposal, PoamFixConfidence.Derived));
    }
    /// <summary>
    /// A device this POA&amp;M cites that the scan reports as not trustworthy — scanned without working
    /// credentials, or a failed scan. Reported without a fix: it is put right by a fresh scan, not by
    /// editing the file.
    /// </summary>
    /// <param name="quality">Hostname → the scan's word on that machine. Null skips the check.</param>
    private static PoamCorrection? DeviceScanQuality(
        PoamUpdateItem item,
        IReadOnlyDictionary<string, ScannedHost>? quality)
    {
        if (quality is null || quality.Count == 0) return null;

        var unreliable = new List<string>();
        foreach (var device in SplitHosts(item.DevicesAffected))
        {
            // This searches the values with SameHost instead of a key lookup, so "HOST-01" on the
            // item still finds "host-01.lan" from the scan.
            var host = quality.Values.FirstOrDefault(h => SameHost(h.Name, device));
            // Hosts the scan never saw are not reported; only a known untrustworthy scan is.
            if (host is not null && !host.Trustworthy)
                unreliable.Add(device + " (" + host.Problem + ")");
        }

        if (unreliable.Count == 0) return null;

        return new PoamCorrection(
            item,
            CorrectionKind.DeviceScanQuality,
            CorrectionSeverity.Warning,
            "Scanned without credentials or with a failed scan: " + string.Join(", ", unreliable),
            null);
    }

    /// <summary>
    /// The scanned hosts keyed by trimmed name. Null when there are no hosts to go on.
    /// </summary>
    private static IReadOnlyDictionary<string, ScannedHost>? BuildHostQuality(IReadOnlyList<ScannedHost>? hosts)
    {
        if (hosts is null || hosts.Count == 0) return null;

        var byName = new Dictionary<string, ScannedHost>(StringComparer.OrdinalIgnoreCase);
        foreach (var host in hosts)
        {
            if (string.IsNullOrWhiteSpace(host.Name)) continue;
            var name = host.Name.Trim();

            // A host seen both trusted and untrusted counts as trusted.
            if (!byName.TryGetValue(name, out var existing) || !existing.Trustworthy)
                byName[name] = host;
        }

        return byName.Count > 0 ? byName : null;
    }

    /// <summary>
    /// Hosts the scan finds open that the POA&amp;M never mentions, and hosts the POA&amp;M mentions that
    /// are no longer open. The proposed Devices Affected is the open hosts plus the listed hosts no
    /// loaded scan tests.
    /// </summary>
    private static PoamCorrection? DevicesAffected(PoamUpdateItem item, SecurityCheckIndex index)
    {
        if (string.IsNullOrWhiteSpace(item.SecurityChecks)) return null;

        // Every result that tests this POA&M, whatever its status: open hosts and hosts that are no
        // longer open are kept apart.
        var tests = index.Match(item.SecurityChecks).Select(m => m.Row).ToList();
        // Without any matching row, every listed host would look untested, so nothing is reported.
        if (tests.Count == 0) return null; // tested by none of the loaded scans — nothing to reconcile against

        var scanHosts = DistinctHosts(tests.Where(r => r.Status == "Open"));
        var notOpen = tests.Where(r => r.Status != "Open");
        // A host with an open row on any matching result counts as open, even if other rows for it
        // are closed. So it never lands in both lists.
        var notOpenHosts = DistinctHosts(notOpen).Where(h => !scanHosts.Any(o => SameHost(o, h))).ToList();

        var poamHosts = SplitHosts(item.DevicesAffected);

        var notInScan = scanHosts.Where(h => !poamHosts.Any(p => SameHost(p, h))).ToList();
        var closedOnPoam = poamHosts.Where(p => notOpenHosts.Any(h => SameHost(h, p))).ToList();
        // Listed hosts that no matching row mentions at all. They are neither confirmed nor
        // contradicted, so they are kept in the proposal.
        var notTested = poamHosts.Where(p => !scanHosts.Any(h => SameHost(h, p)) && !notOpenHosts.Any(h => SameHost(h, p))).ToList();

        // Untested hosts alone raise nothing; only a missing open host or a listed closed host
        // does.
        if (notInScan.Count == 0 && closedOnPoam.Count == 0) return null;

        var corrections = new List<string>();

        if (notInScan.Count > 0)
            corrections.Add("Open in scan, not on the POA&M: " + string.Join(", ", notInScan));

        if (closedOnPoam.Count > 0)
            corrections.Add("On the POA&M, no longer open: " + string.Join(", ", closedOnPoam));

        if (notTested.Count > 0)
            corrections.Add("Not covered by the loaded scans (not counted): " + string.Join(", ", notTested));

        // Example: the scan has A and B open and C closed, and the POA&M lists B, C and D. The
        // report gives A as missing, C as no longer open and D as untested. The proposal is "A, B,
        // D".
        var resolved = scanHosts.Concat(notTested).Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(h => h, StringComparer.OrdinalIgnoreCase).ToList();

        return new PoamCorrection(
            item,
            CorrectionKind.DevicesAffected,
            CorrectionSeverity.Error,
            string.Join("  ·  ", corrections),
            new PoamCorrectionFix("Devices Affected", item.DevicesAffected, string.Join(", ", resolved), PoamFixConfidence.Derived));
    }

    private static List<string> DistinctHosts(IEnumerable<ChecklistRuleRow> rows) =>
        rows.Select(r => (r.Hostname ?? string.Empty).Trim())
            .Where(h => h.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>host = host, or host matches host up to its domain part ("pc-1626" and "PC-1626.lan").</summary>
    private static bool SameHost(string? left, string? right)
    {
        left = BareHost(left);
        right = BareHost(right);
        if (left.Equals(right, StringComparison.OrdinalIgnoreCase)) return true;
        // Two names that differ only match when exactly one carries a domain part. So "pc-1"
        // matches "pc-1.lan", but "pc-1.lan" never matches "pc-1.corp", and "pc-1" never matches
        // "pc-2".
        if (left.Contains('.') == right.Contains('.')) return false;
        // The trailing dot keeps "pc-1" from matching "pc-10.lan"; only a whole leading label
        // counts.
        return left.StartsWith(right + ".", StringComparison.OrdinalIgnoreCase) ||
               right.StartsWith(left + ".", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A parenthesised suffix removed from a host: "HOST-01 (a1954f)" and "HOST-01" are one machine.
    /// </summary>
    private static string BareHost(string? hostname)
    {
        var text = hostname ?? string.Empty;
        var cut = text.IndexOf('(');
        // The cut must be above zero, so a name that begins with "(" is kept whole rather than cut
        // down to an empty string.
        return (cut > 0 ? text[..cut] : text).Trim();
    }

    /// <summary>A Devices Affected value split on the usual separators — commas, semicolons, spaces, pipes, newlines.</summary>
    private static List<string> SplitHosts(string? devicesAffected)
    {
        if (string.IsNullOrWhiteSpace(devicesAffected)) return new List<string>();

        // Duplicates are removed ignoring case, but "pc-1" and "pc-1.lan" both survive as separate
        // entries here.
        return Regex.Replace(devicesAffected, @"[ \t]*\([^)]*\)", string.Empty)
            .Split(new[] { ',', ';', ' ', '|', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(h => h.Trim())
            .Where(h => h.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static PoamCorrection? RawSeverity(PoamUpdateItem item, SecurityCheckIndex index)
    {
        if (string.IsNullOrWhiteSpace(item.SecurityChecks)) return null;

        var matches = index.Match(item.SecurityChecks);
        if (matches.Count == 0) return null;

        // Only the first match's severity is used; other matching rows are not compared.
        var expected = PoamValidation.TranslateSeverity(matches[0].Row.Severity);
        // A severity that does not translate gives no basis for a claim, so nothing is reported.
        if (string.IsNullOrWhiteSpace(expected)) return null;

        var actual = item.RawSeverity;
        if (string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase)) return null;

        return new PoamCorrection(
            item,
            CorrectionKind.RawSeverity,
            CorrectionSeverity.Error,
            $"POA&M says {(string.IsNullOrWhiteSpace(actual) ? "(blank)" : actual)}, scan says {expected}",
            new PoamCorrectionFix("Raw Severity", actual, expected, PoamFixConfidence.Derived));
    }

    /// <summary>
    /// The latest milestone scheduled date that parses, or null when there is none.
    /// </summary>
    public static DateTime? LastMilestoneDate(PoamUpdateItem item)
    {
        DateTime? latest = null;
        foreach (var milestone in item.Milestones)
        {
            if (!TryParseDate(milestone.ScheduledDate, out var date)) continue;
            if (latest is null || date > latest) latest = date;
        }
        return latest;
    }

    private static PoamCorrection? Milestone(PoamUpdateItem item, DateTime today, bool reportMissing)
    {
        var last = LastMilestoneDate(item);

        if (last is null)
        {
            // Milestones that exist but whose dates all fail to parse are left alone; only an item
            // with no milestones at all is reported as missing.
            if (!reportMissing || item.Milestones.Count > 0) return null;

            return new PoamCorrection(
                item,
                CorrectionKind.MilestoneMissing,
                CorrectionSeverity.Warning,
                "No milestone, so nothing states when this will be resolved",
                new PoamCorrectionFix("Milestone scheduled date", null, SuggestedDate(today), PoamFixConfidence.Suggested));
        }

        if (!PoamCorrectionRules.CheckMilestoneDates) return null;

        var date = last.Value.Date;
        // Both sides are whole dates, so the time of day never shifts the count. A milestone due
        // today gives 0 and is reported as expiring, not expired.
        var days = (date - today.Date).Days;

        if (days < 0)
        {
            return new PoamCorrection(
                item,
                CorrectionKind.MilestoneExpired,
                CorrectionSeverity.Error,
                $"Last milestone was due {date:M/d/yyyy} — {-days} day(s) ago",
                new PoamCorrectionFix("Milestone scheduled date", $"{date:M/d/yyyy}", SuggestedDate(today), PoamFixConfidence.Suggested));
        }

        // The limit is inclusive: exactly 30 days out is still flagged, and 31 is not.
        if (days <= ExpiringWithinDays)
        {
            return new PoamCorrection(
                item,
                CorrectionKind.MilestoneExpiring,
                CorrectionSeverity.Warning,
                $"Last milestone due {date:M/d/yyyy} — {days} day(s) away",
                new PoamCorrectionFix("Milestone scheduled date", $"{date:M/d/yyyy}", SuggestedDate(today), PoamFixConfidence.Suggested));
        }

        return null;
    }

    private static string SuggestedDate(DateTime today) =>
        today.Date.AddDays(SuggestedMilestoneDays).ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Writes the correction's fix onto its item, in memory. Returns false if there was nothing to
    /// write, so the caller does not report as corrected something that was not.
    /// </summary>
    public static bool Apply(PoamCorrection correction)
    {
        ArgumentNullException.ThrowIfNull(correction);

        var fix = correction.Fix;
        // Scan-quality corrections carry no fix, so they always end here.
        if (fix is null) return false;

        var item = correction.Item;

        switch (correction.Kind)
        {
            case CorrectionKind.MissingRequiredField:
                // Only an empty cell is filled in; false when the cell already held something.
                return PoamDefaultsFill.TryFillBlank(item, fix.Field, fix.ProposedValue);

            case CorrectionKind.RawSeverity:
                item.RawSeverity = fix.ProposedValue;
                return true;

            case CorrectionKind.DevicesAffected:
                item.DevicesAffected = fix.ProposedValue;
                return true;

            case CorrectionKind.NotOpenInTestResults:
            case CorrectionKind.AbsentFromTestResults:
                // The closing date comes from the clock at the moment of applying, not from the
                // today given to Evaluate.
                PoamUpdateBuilder.MarkClosed(item, DateTime.Today);
                return true;

            case CorrectionKind.MilestoneMissing:
                item.Milestones.Add(new PoamUpdateMilestone
                {
                    Description = "To be determined",
                    Status = "Open",
                    ScheduledDate = fix.ProposedValue
                });
                return true;

            case CorrectionKind.MilestoneExpiring:
            case CorrectionKind.MilestoneExpired:
                // This targets the same milestone whose date LastMilestoneDate reported. It
                // returns false when no milestone date parses any longer.
                var latest = LatestMilestone(item);
                if (latest is null) return false;
                latest.ScheduledDate = fix.ProposedValue;
                return true;

            default:
                return false;
        }
    }

    private static PoamUpdateMilestone? LatestMilestone(PoamUpdateItem item)
    {
        PoamUpdateMilestone? result = null;
        DateTime? latest = null;

        foreach (var milestone in item.Milestones)
        {
            if (!TryParseDate(milestone.ScheduledDate, out var date)) continue;
            // Strictly later only, so among milestones with equal dates the first in the list is
            // the one changed.
            if (latest is null || date > latest)
            {
                latest = date;
                result = milestone;
            }
        }
        return result;
    }

    private static bool TryParseDate(string? text, out DateTime value)
    {
        value = default;
        if (string.IsNullOrWhiteSpace(text)) return false;

        var trimmed = text.Trim();
        string[] formats = { "M/d/yyyy", "MM/dd/yyyy", "yyyy-MM-dd", "M/d/yy" };
        // The fixed formats are tried first. The general invariant parse is only a fallback for
        // other spellings.
        return DateTime.TryParseExact(trimmed, formats, System.Globalization.CultureInfo.InvariantCulture,
                   System.Globalization.DateTimeStyles.None, out value)
            || DateTime.TryParse(trimmed, System.Globalization.CultureInfo.InvariantCulture,
                   System.Globalization.DateTimeStyles.None, out value);
    }
}
