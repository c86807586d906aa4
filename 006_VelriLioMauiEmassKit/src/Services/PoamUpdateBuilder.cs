/*
 * Turns checklist findings and existing eMASS POA&M items into draft edit items for a merge.
 * FindAddCandidates matches each loaded POA&M's security checks against the checklist through
 * SecurityCheckIndex, adds the SecurityChecks of drafts already made, and groups the Open rows
 * still uncovered into OpenFinding records keyed by identifier. BuildAdd seeds a new item from one
 * finding plus PoamUpdateDefaults. BuildUpdate and BuildClose copy an existing item and capture
 * its baseline before changing status, hosts or milestones, and MarkClosed can also close any item
 * in place. The class holds no state of its own.
 */
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Determines what changes (add / update / close) a merge performs and constructs draft items.
/// Works with a collection of eMASS POA&amp;Ms and checklist findings.
/// </summary>
public static class PoamUpdateBuilder
{
    // ------------------------------------------------------------------ add candidates

    /// <summary>Checklist findings (Open status) that have no POA&amp;M yet — the "new" set.</summary>
    public static List<OpenFinding> FindAddCandidates(
        IReadOnlyList<ChecklistRuleRow> checklistRows,
        PoamUpdateDefaults defaults,
        IReadOnlyList<VulnerabilityField> fields,
        IEnumerable<PoamItem> loadedPoam,
        IEnumerable<PoamUpdateItem> updateItems)
    {
        // The identifier is read through the field configured as SecurityChecksField; FieldFor
        // falls back to the first field when that key is absent, so an empty field list throws
        // here.
        var idField = FieldFor(fields, defaults.SecurityChecksField);
        var index = new SecurityCheckIndex(checklistRows);

        // Identifiers compare case-insensitively, so "V-100" on a POA&M covers a row whose
        // identifier reads "v-100".
        var covered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in loadedPoam)
        {
            // Every row the index matches counts as covered, whatever that row's status, so a
            // POA&M that names a check keeps it out of the add set.
            foreach (SecurityCheckMatch hit in index.Match(item.SecurityChecks))
            {
                var id = idField.Get(hit.Row);
                if (!string.IsNullOrEmpty(id))
                {
                    covered.Add(id);
                }
            }
        }
        // Draft items add their SecurityChecks text as one whole key without going through the
        // index, so only a row identifier equal to that exact text is treated as covered.
        foreach (var u in updateItems)
        {
            if (!string.IsNullOrEmpty(u.SecurityChecks))
            {
                covered.Add(u.SecurityChecks);
            }
        }

        // Status must equal "Open" exactly, case-sensitively; grouping is case-insensitive and
        // keeps the first spelling seen. Example: Open rows A/host1 and A/host2, a Closed row B,
        // and an Open row C already covered give one finding, A with two rows.
        return checklistRows
            .Where(r => r.Status == "Open")
            .Select(r => (Id: idField.Get(r), Row: r))
            .Where(x => !string.IsNullOrEmpty(x.Id) && !covered.Contains(x.Id))
            .GroupBy(x => x.Id, StringComparer.OrdinalIgnoreCase)
            .Select(g => new OpenFinding(g.Key, g.Select(x => x.Row).ToList()) { DateIdentifiedSource = defaults.DateIdentifiedSource })
            .OrderBy(f => f.SecurityCheckId, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// A findings screen item: every checklist row sharing one Rule / SecurityChecks ID.
    /// Derived once rather than scattered across callers.
    /// </summary>
    public sealed record OpenFinding(string SecurityCheckId, IReadOnlyList<ChecklistRuleRow> Rows)
    {
        /// <summary>
        /// Title, Source and severity come from the first row only; FindAddCandidates never builds
        /// a finding with no rows, since each group has at least one.
        /// </summary>
        public string? Title => Rows[0].Title;
        public string? Source => Rows[0].Source;
        public string? TranslatedSeverity => PoamValidation.TranslateSeverity(Rows[0].Severity);
        /// <summary>
        /// Blank or null hostnames are dropped and duplicates removed with a case-sensitive
        /// comparison; the list is rebuilt on every read, including each HostCount access.
        /// </summary>
        public IReadOnlyList<string> Hosts => Rows.Select(r => r.Hostname ?? string.Empty)
                                            .Where(h => h.Length > 0).Distinct().ToList();
        public int HostCount => Hosts.Count;
        /// <summary>
        /// Max over nullable values skips nulls and gives null when no row has a value.
        /// </summary>
        public int? DaysSincePublication => Rows.Select(r => r.DaysSincePublication).Where(d => d.HasValue).Max();
        /// <summary>
        /// One true row makes the answer true; otherwise one false row makes it false; with only
        /// nulls it stays null. Example: null, false, true gives true.
        /// </summary>
        public bool? PoamRequired =>
            Rows.Any(r => r.PoamRequired == true) ? true
            : Rows.Any(r => r.PoamRequired == false) ? false
            : null;

        /// <summary>
        /// Earliest non-null date across the rows, or null when none carries one.
        /// </summary>
        public DateTime? PublicationDate => Rows.Select(r => r.PublicationDate).Where(d => d.HasValue).Min();
        public DateTime? FirstIdentified => Rows.Select(r => r.FirstIdentified).Where(d => d.HasValue).Min();
        public DateTime? ScanDate => Rows.Select(r => r.ScanDate).Where(d => d.HasValue).Min();

        /// <summary>Which of the date fields to seed the POA&amp;M's Date Identified with.</summary>
        public DateIdentifiedSource DateIdentifiedSource { get; init; }

        /// <summary>Date Identified under the chosen source.</summary>
        public DateTime? DateIdentified => DateIdentifiedFor(DateIdentifiedSource);

        /// <summary>
        /// Only FirstIdentified and ScanDate map to a date; any other value leaves Date Identified
        /// empty.
        /// </summary>
        public DateTime? DateIdentifiedFor(DateIdentifiedSource source) => source switch
        {
            DateIdentifiedSource.FirstIdentified => FirstIdentified,
            DateIdentifiedSource.ScanDate => ScanDate,
            _ => null,
        };

        /// <summary>Rows' POA&amp;M status values; distinct non-empty values joined.</summary>
        public string? PoamStatus => string.Join("; ", Rows.Select(r => r.PoamStatus?.Trim())
                                                   .Where(s => !string.IsNullOrEmpty(s)).Distinct(StringComparer.OrdinalIgnoreCase));
    }

    // ------------------------------------------------------------------ building

    /// <summary>Builds a new draft item from a checklist finding, pre-populated with blanket defaults.</summary>
    public static PoamUpdateItem BuildAdd(OpenFinding finding, PoamUpdateDefaults defaults,
                                          IReadOnlyList<VulnerabilityField> fields)
    {
        // The first row supplies the title, the description fields, the fix text for the milestone
        // and the impact discussion for the whole finding.
        var row = finding.Rows[0];
        var rawSeverity = finding.TranslatedSeverity;
        // A non-empty override replaces the translated severity in Severity, while RawSeverity
        // keeps the translated value. Example: translated "High" with override "Moderate" gives
        // Severity "Moderate" and RawSeverity "High".
        var severity = string.IsNullOrEmpty(defaults.SeverityOverride) ? rawSeverity : defaults.SeverityOverride;

        // Summary reads the field keyed "Title", falling back to the first field. Date Identified
        // uses the source named in defaults rather than the finding's own DateIdentifiedSource;
        // the two agree for findings made by FindAddCandidates.
        var item = new PoamUpdateItem
        {
            Action = PoamUpdateAction.Add,
            SecurityChecks = finding.SecurityCheckId,
            Summary = NullIfEmpty(FieldFor(fields, "Title").Get(row)),
            ControlVulnerabilityDescription = ComposeCvd(row, defaults, fields),
            PoamStatus = "Ongoing",
            ScheduledCompletionDate = NullIfEmpty(defaults.ScheduledCompletionDate),
            DateIdentified = PoamColumnMap.FormatDate(finding.DateIdentifiedFor(defaults.DateIdentifiedSource)),
            IdentificationSource = defaults.IdentificationSource,
            ControlsAps = PoamControlFormat.KeepOnly(defaults.ControlsAps),
            IdentificationSourceDetails = finding.Source,
            OfficeOrg = NullIfEmpty(defaults.OfficeOrg),
            ResourcesRequired = NullIfEmpty(defaults.ResourcesRequired),
            Comments = NullIfEmpty(defaults.Comments),
            RawSeverity = rawSeverity,
            // All affected hosts ride in Devices Affected; no SecurityChecks <-> hardware-list link.
            DevicesAffected = string.Join(", ", finding.Hosts),
            PredisposingConditions = NullIfEmpty(defaults.PredisposingConditions),
            ThreatDescription = NullIfEmpty(defaults.ThreatDescription),
            Severity = severity,
            RelevanceOfThreat = defaults.RelevanceOfThreat,
            Impact = defaults.Impact,
            ImpactDescription = row.Discussion
        };

        // Runs after the initializer has set Severity, RelevanceOfThreat and Impact, so the
        // derivation sees the final inputs.
        ApplyRiskChain(item);

        // Always one milestone, pre-populated; removable in the UI.
        item.Milestones.Add(BuildDefaultMilestone(row, defaults));

        return item;
    }

    /// <summary>
    /// Builds an update item for an existing POA&amp;M: status set to Ongoing, affected hosts
    /// refreshed from open checklist rows, and optionally a new default milestone.
    /// </summary>
    public static PoamUpdateItem BuildUpdate(PoamItem existing, PoamUpdateDefaults defaults,
                                             IReadOnlyList<ChecklistRuleRow> checklistRows,
                                             bool addMilestone)
    {
        // The baseline is captured inside CopyExisting before the status, host and milestone
        // changes below, so those changes show up as edits against it.
        var item = CopyExisting(existing, PoamUpdateAction.Update);

        // Every reconciled item is set to Ongoing.
        item.PoamStatus = "Ongoing";
        // With no checklist rows the copied Devices Affected is left as it was.
        if (checklistRows.Count > 0)
        {
            var index = new SecurityCheckIndex(checklistRows);
            // Only Open matched rows contribute hosts, blanks dropped, in the order the index
            // returns them.
            var hosts = index.Match(existing.SecurityChecks)
                .Where(m => m.Row.Status == "Open")
                .Select(m => m.Row.Hostname ?? string.Empty)
                .Where(h => h.Length > 0)
                .Distinct()
                .ToList();
            // Hosts are replaced only when some were found and SameHosts reports a difference;
            // when no open row matches, the existing list is kept rather than cleared.
            if (hosts.Count > 0 && !PoamUpdateDiff.SameHosts(item.DevicesAffected, string.Join(", ", hosts)))
            {
                item.DevicesAffected = string.Join(", ", hosts);
            }
        }

        if (addMilestone)
        {
            // The fix text is the first non-empty Fix among matched rows of any status; with no
            // rows or no fix, the milestone falls back to the default description.
            var fix = checklistRows.Count > 0 ? new SecurityCheckIndex(checklistRows)
                .Match(existing.SecurityChecks).Select(m => m.Row.Fix).FirstOrDefault(f => !string.IsNullOrEmpty(f)) : null;
            var milestone = BuildDefaultMilestone(fix, defaults);
            item.Milestones.Add(milestone);
        }

        return item;
    }

    /// <summary>Builds a standalone close item (used when the close is not part of an update merge).</summary>
    public static PoamUpdateItem BuildClose(PoamItem existing)
    {
        // The copy's baseline is taken before closing, so the close shows up as edits to status,
        // dates and milestones.
        var item = CopyExisting(existing, PoamUpdateAction.Close);
        MarkClosed(item, DateTime.Today);
        return item;
    }

    /// <summary>
    /// Closes an edit set in place: Status becomes Completed and any dates the
    /// user hasn't filled yet default to today. Existing milestones are completed too —
    /// anything else would leave them contradicting the closed item.
    /// </summary>
    public static void MarkClosed(PoamUpdateItem item, DateTime today)
    {
        // A null item throws ArgumentNullException before anything is changed.
        ArgumentNullException.ThrowIfNull(item);

        // One formatted date is shared by the item and all of its milestones.
        var todayText = PoamColumnMap.FormatDate(today);
        item.Action = PoamUpdateAction.Close;
        item.PoamStatus = "Completed";
        // A whitespace-only completion date on the item is replaced; the milestone check below
        // uses IsNullOrEmpty, so a whitespace-only milestone date is kept.
        if (string.IsNullOrWhiteSpace(item.CompletionDate))
        {
            item.CompletionDate = todayText;
        }
        foreach (var m in item.Milestones)
        {
            // Completed and Archived milestones keep their status; every other value, null
            // included, becomes Completed.
            if (m.Status is not ("Completed" or "Archived"))
            {
                m.Status = "Completed";
            }
            if (string.IsNullOrEmpty(m.CompletionDate))
            {
                m.CompletionDate = todayText;
            }
        }
    }

    private static PoamUpdateItem CopyExisting(PoamItem existing, PoamUpdateAction action)
    {
        // The copy is built first so the baseline records the existing values before any caller
        // edits them.
        var item = BuildCopy(existing, action);
        PoamUpdateFields.CaptureBaseline(item);
        // ControlsAps is read-only here; carry it into the baseline (and therefore the payload)
        // so the import does not clear existing mappings.
        item.Baseline.Fields[nameof(PoamUpdateItem.ControlsAps)] = existing.ControlsAps;
        return item;
    }

    /// <summary>
    /// Dates become formatted text for editing, eMASS comments land in Comments, and milestones are
    /// rebuilt as new objects so edits to the draft do not touch the loaded item's milestone list.
    /// </summary>
    private static PoamUpdateItem BuildCopy(PoamItem existing, PoamUpdateAction action) => new()
    {
        Action = action,
        PoamItemId = existing.PoamItemId,
        EmassId = existing.Id,
        SecurityChecks = existing.SecurityChecks,
        Summary = existing.Summary,
        ControlVulnerabilityDescription = existing.ControlVulnerabilityDescription,
        ControlsAps = PoamControlFormat.CopyFromPoam(existing.ControlsAps),
        PoamStatus = existing.PoamStatus,
        ScheduledCompletionDate = PoamColumnMap.FormatDate(existing.ScheduledCompletionDate),
        RiskAcceptExpirationDate = PoamColumnMap.FormatDate(existing.RiskAcceptExpirationDate),
        CompletionDate = PoamColumnMap.FormatDate(existing.CompletionDate),
        DateIdentified = PoamColumnMap.FormatDate(existing.DateIdentified),
        IdentificationSource = existing.IdentificationSource,
        IdentificationSourceDetails = existing.IdentificationSourceDetails,
        OfficeOrg = existing.OfficeOrg,
        ResourcesRequired = existing.ResourcesRequired,
        ActualCost = existing.ActualCost,
        Comments = existing.EmassComments,
        RawSeverity = existing.RawSeverity,
        DevicesAffected = existing.DevicesAffected,
        Mitigations = existing.Mitigations,
        PredisposingConditions = existing.PredisposingConditions,
        Severity = existing.Severity,
        RelevanceOfThreat = existing.RelevanceOfThreat,
        ThreatDescription = existing.ThreatDescription,
        Likelihood = existing.Likelihood,
        Impact = existing.Impact,
        ImpactDescription = existing.ImpactDescription,
        ResidualRiskLevel = existing.ResidualRiskLevel,
        Recommendations = existing.Recommendations,
        ResultingResidualRisk = existing.ResultingResidualRisk,
        Milestones = existing.Milestones.Select(m => new PoamUpdateMilestone
        {
            Id = m.Id,
            Description = m.Description,
            Status = m.Status,
            StatusComments = m.StatusComments,
            ScheduledDate = m.ScheduledDate,
            CompletionDate = m.CompletionDate
        }).ToList()
    };

    /// <summary>
    /// Dependent derivation, delegated to <see cref="PoamRiskRules"/>. Kept as a named
    /// entry point because callers — and their history — reference the builder.
    /// </summary>
    public static void ApplyRiskChain(PoamUpdateItem item) => PoamRiskRules.Recalculate(item);

    /// <summary>
    /// Shorthand that takes the fix text from the given row.
    /// </summary>
    private static PoamUpdateMilestone BuildDefaultMilestone(ChecklistRuleRow row, PoamUpdateDefaults defaults)
        => BuildDefaultMilestone(row.Fix, defaults);

    private static PoamUpdateMilestone BuildDefaultMilestone(string? fix, PoamUpdateDefaults defaults)
    {
        // The fix is used only when defaults enable it and the text is not blank; otherwise the
        // configured text, or null when that is blank.
        var description = defaults.MilestoneDescriptionFromFix && !string.IsNullOrWhiteSpace(fix)
            ? fix
            : NullIfEmpty(defaults.MilestoneDescriptionText);
        return new PoamUpdateMilestone
        {
            Description = description,
            Status = defaults.MilestoneStatus,
            ScheduledDate = NullIfEmpty(defaults.MilestoneScheduledDate)
        };
    }

    /// <summary>
    /// Builds one "DisplayName: value" line per configured key, in CvdFields order, skipping
    /// unknown keys and blank values. Example: two known keys, one blank, give a single line. When
    /// nothing qualifies the result is an empty string rather than null.
    /// </summary>
    internal static string? ComposeCvd(ChecklistRuleRow row, PoamUpdateDefaults defaults, IReadOnlyList<VulnerabilityField> fields)
    {
        var parts = new List<string>();
        foreach (var key in defaults.CvdFields)
        {
            var field = fields.FirstOrDefault(f => f.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (field is null)
            {
                continue;
            }
            var value = field.Get(row);
            if (!string.IsNullOrWhiteSpace(value))
            {
                parts.Add($"{field.DisplayName}: {value}");
            }
        }
        return string.Join(Environment.NewLine, parts);
    }

    /// <summary>
    /// Key match ignores case; the fallback to the first field throws when the list is empty.
    /// </summary>
    private static VulnerabilityField FieldFor(IReadOnlyList<VulnerabilityField> fields, string key)
        => fields.FirstOrDefault(f => f.Key.Equals(key, StringComparison.OrdinalIgnoreCase)) ?? fields[0];

    /// <summary>
    /// Whitespace-only text is also turned into null, so defaults made of spaces leave the target
    /// field unset.
    /// </summary>
    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;

    // ------------------------------------------------------------------ export mapping

    /// <summary>Maps effective update items back to row models for round-trip Export.</summary>
    public static List<PoamItem> ToPoamItems(IEnumerable<PoamUpdateItem> items) => items.Select(u => new PoamItem
    {
        Id = u.EmassId,
        PoamItemId = u.PoamItemId,
        SecurityChecks = u.SecurityChecks,
        Summary = u.Summary,
        ControlVulnerabilityDescription = u.ControlVulnerabilityDescription,
        ControlsAps = u.ControlsAps,
        PoamStatus = u.PoamStatus,
        ScheduledCompletionDate = PoamColumnMap.ParseDate(u.ScheduledCompletionDate),
        RiskAcceptExpirationDate = PoamColumnMap.ParseDate(u.RiskAcceptExpirationDate),
        CompletionDate = PoamColumnMap.ParseDate(u.CompletionDate),
        DateIdentified = PoamColumnMap.ParseDate(u.DateIdentified),
        IdentificationSource = u.IdentificationSource,
        IdentificationSourceDetails = u.IdentificationSourceDetails,
        OfficeOrg = u.OfficeOrg,
        ResourcesRequired = u.ResourcesRequired,
        ActualCost = u.ActualCost,
        EmassComments = u.Comments,
        RawSeverity = u.RawSeverity,
        DevicesAffected = u.DevicesAffected,
        Mitigations = u.Mitigations,
        PredisposingConditions = u.PredisposingConditions,
        Severity = u.Severity,
        RelevanceOfThreat = u.RelevanceOfThreat,
        ThreatDescription = u.ThreatDescription,
        Likelihood = u.Likelihood,
        Impact = u.Impact,
        ImpactDescription = u.ImpactDescription,
        ResidualRiskLevel = u.ResidualRiskLevel,
        Recommendations = u.Recommendations,
        ResultingResidualRisk = u.ResultingResidualRisk,
        Milestones = u.Milestones.Select(m => new PoamMilestone
        {
            Id = m.Id,
            Description = m.Description,
            Status = m.Status,
            StatusComments = m.StatusComments,
            ScheduledDate = m.ScheduledDate,
            CompletionDate = m.CompletionDate
        }).ToList()
    }).ToList();
}
