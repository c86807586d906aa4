/*
 * Maps POA&M spreadsheet headers to PoamItem properties for import and export, and describes three
 * known template layouts. On import, BuildHeaderLookup turns every known header text into its
 * normalized form and keys it case-insensitively to its column, and DetectTemplate picks a layout
 * from sheet headers normalized the same way through NormalizeHeader. On export, TemplateFor gives
 * a layout whose column order lists keys, with MilestoneBlock marking where the milestone
 * sub-columns go, and HeaderFor gives the header text for each key. Item date columns pass through
 * ParseDate and FormatDate so they round-trip as M/d/yyyy text, while milestone dates stay text
 * and only Excel serial numbers are rewritten. All data is static and built once when the type
 * initializes.
 */
using System.Globalization;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The POA&amp;M spreadsheet columns. Each column has a key, every header text it may carry on import,
/// and its accessors on a <see cref="PoamItem"/>. The milestone sub-columns and the known template
/// layouts (Navy, Army, Air Force) are defined here as well. Each layout has its export column order,
/// the header that identifies it and the headers it renames.
/// </summary>
public static class PoamColumnMap
{
    /// <summary>
    /// Column keys tie Columns, the template export orders and HeaderOverrides together, and
    /// HeaderFor matches them with exact, case-sensitive equality. A duplicated key would make
    /// HeaderFor resolve to its first entry only, and a key with no entry in Columns and no
    /// override makes HeaderFor throw.
    /// </summary>
    public const string PoamItemId           = "PoamItemId";
    /// <summary>
    /// A key need not equal the PoamItem property it maps to: Cvd reads
    /// ControlVulnerabilityDescription, Comments reads EmassComments and LegacyMilestonesText reads
    /// MilestonesText.
    /// </summary>
    public const string Cvd                  = "Cvd";
    public const string Summary              = "Summary";
    /// <summary>
    /// DateIdentified and the three completion or expiration date keys below hold DateTime values
    /// on PoamItem, so their accessors convert through FormatDate and ParseDate, and text that
    /// cannot be parsed is stored as null.
    /// </summary>
    public const string DateIdentified       = "DateIdentified";
    public const string ActualCost           = "ActualCost";
    /// <summary>
    /// Accepted under three headers; the Air Force layout exports it under its second header
    /// through HeaderOverrides, while the other layouts use "Controls / APs".
    /// </summary>
    public const string ControlsAps          = "ControlsAps";
    public const string SecurityChecks       = "SecurityChecks";
    public const string PoamStatus           = "PoamStatus";
    public const string ScheduledCompletionDate     = "ScheduledCompletionDate";
    public const string RiskAcceptExpirationDate    = "RiskAcceptExpirationDate";
    public const string CompletionDate              = "CompletionDate";
    public const string IdentificationSource        = "IdentificationSource";
    public const string IdentificationSourceDetails = "IdentificationSourceDetails";
    public const string OfficeOrg                   = "OfficeOrg";
    public const string ResourcesRequired           = "ResourcesRequired";
    public const string Comments                    = "Comments";
    public const string RawSeverity          = "RawSeverity";
    public const string DevicesAffected      = "DevicesAffected";
    /// <summary>
    /// Its value comes from the PoamItem property name, so the key is "Mitigations", the same text
    /// the Army and Air Force overrides give as its header.
    /// </summary>
    public const string Mitigations          = nameof(PoamItem.Mitigations);     // renamed on the Army and Air Force sheets
    public const string PredisposingConditions      = "PredisposingConditions";
    /// <summary>
    /// The value from nameof follows the PoamItem property, but nameof on these constants in the
    /// header arrays yields the constant's own identifier. Both are "Severity" now, but after a
    /// property rename only the key would change.
    /// </summary>
    public const string Severity             = nameof(PoamItem.Severity);
    public const string RelevanceOfThreat    = "RelevanceOfThreat";
    public const string ThreatDescription    = nameof(PoamItem.ThreatDescription);
    public const string Likelihood           = nameof(PoamItem.Likelihood);
    public const string Impact               = nameof(PoamItem.Impact);
    public const string ImpactDescription    = "ImpactDescription";
    public const string ResidualRiskLevel    = "ResidualRiskLevel";
    public const string Recommendations      = nameof(PoamItem.Recommendations);
    public const string ResultingResidualRisk       = "ResultingResidualRisk";
    /// <summary>
    /// Both legacy milestone keys appear in no template's export order, so they are only matched on
    /// import, where BuildHeaderLookup covers every entry of Columns.
    /// </summary>
    public const string LegacyMilestonesText = "LegacyMilestonesText";
    public const string LegacyMilestoneChanges = "LegacyMilestoneChanges";

    /// <summary>U.S. Army "Identified in CFO Audit or other review".</summary>
    public const string IdentifiedInCfoAudit        = "IdentifiedInCfoAudit";
    /// <summary>
    /// The personnel and non-personnel resource keys appear only in the Army export order, though a
    /// sheet of any layout can still supply them on import.
    /// </summary>
    public const string PersonnelCostCode           = "PersonnelCostCode";
    public const string PersonnelFundedBaseHours    = "PersonnelFundedBaseHours";
    public const string PersonnelUnfundedBaseHours  = "PersonnelUnfundedBaseHours";
    public const string PersonnelNonFundingObstacle = "PersonnelNonFundingObstacle";
    public const string PersonnelNonFundedObstacleOther = "PersonnelNonFundedObstacleOther";
    public const string NonPersonnelCostCode           = "NonPersonnelCostCode";
    public const string NonPersonnelFundedAmount       = "NonPersonnelFundedAmount";
    public const string NonPersonnelUnfundedAmount     = "NonPersonnelUnfundedAmount";
    public const string NonPersonnelNonFundingObstacle = "NonPersonnelNonFundingObstacle";
    public const string NonPersonnelNonFundingObstacleOther = "NonPersonnelNonFundingObstacleOther";

    /// <summary>
    /// Every column the templates carry, in no particular order — template-specific layout lives on
    /// <see cref="PoamTemplateDefinition"/>. The first header of a column is the one it carries on a
    /// template's sheet unless the template overrides it.
    /// </summary>
    public static readonly IReadOnlyList<PoamColumn> Columns = new[]
    {
        new PoamColumn(PoamItemId,        new[] { "POA&M Item ID" },
            i => i.PoamItemId, (i, v) => i.PoamItemId = v),
        new PoamColumn(Cvd,               new[] { "Vulnerability Description", "Control Vulnerability Description" },
            i => i.ControlVulnerabilityDescription, (i, v) => i.ControlVulnerabilityDescription = v),
        new PoamColumn(Summary,           new[] { nameof(Summary) },
            i => i.Summary, (i, v) => i.Summary = v),
        new PoamColumn(DateIdentified,    new[] { "Date Identified" },
            i => FormatDate(i.DateIdentified), (i, v) => i.DateIdentified = ParseDate(v)),
        new PoamColumn(ActualCost,        new[] { "Actual Cost" },
            i => i.ActualCost, (i, v) => i.ActualCost = v),
        new PoamColumn(ControlsAps,       new[] { "Controls / APs", "Security Control Number (NC/NA controls only)", "Security Control Number" },
            i => i.ControlsAps, (i, v) => i.ControlsAps = v),
        new PoamColumn(SecurityChecks,    new[] { "Security Checks" },
            i => i.SecurityChecks, (i, v) => i.SecurityChecks = v),
        new PoamColumn(PoamStatus,        new[] { "POA&M Status", "Status" },
            i => i.PoamStatus, (i, v) => i.PoamStatus = v),
        new PoamColumn(ScheduledCompletionDate, new[] { "POA&M Scheduled Completion Date", "Scheduled Completion Date" },
            i => FormatDate(i.ScheduledCompletionDate), (i, v) => i.ScheduledCompletionDate = ParseDate(v)),
        new PoamColumn(RiskAcceptExpirationDate, new[] { "POA&M Requested Risk Accepted Expiration Date" },
            i => FormatDate(i.RiskAcceptExpirationDate), (i, v) => i.RiskAcceptExpirationDate = ParseDate(v)),
        new PoamColumn(CompletionDate,    new[] { "POA&M Completion Date" },
            i => FormatDate(i.CompletionDate), (i, v) => i.CompletionDate = ParseDate(v)),
        new PoamColumn(IdentificationSource, new[] { "Identification Source", "Source Identifying Vulnerability" },
            i => i.IdentificationSource, (i, v) => i.IdentificationSource = v),
        new PoamColumn(IdentificationSourceDetails, new[] { "Identification Source Details" },
            i => i.IdentificationSourceDetails, (i, v) => i.IdentificationSourceDetails = v),
        new PoamColumn(OfficeOrg,         new[] { "Office/Org", "Office / Org" },
            i => i.OfficeOrg, (i, v) => i.OfficeOrg = v),
        new PoamColumn(ResourcesRequired, new[] { "Resources", "Resources Required" },
            i => i.ResourcesRequired, (i, v) => i.ResourcesRequired = v),
        new PoamColumn(Comments,          new[] { nameof(Comments) },
            i => i.EmassComments, (i, v) => i.EmassComments = v),
        new PoamColumn(RawSeverity,       new[] { "Raw Severity" },
            i => i.RawSeverity, (i, v) => i.RawSeverity = v),
        new PoamColumn(DevicesAffected,   new[] { "Devices Affected" },
            i => i.DevicesAffected, (i, v) => i.DevicesAffected = v),
        new PoamColumn(Mitigations,       new[] { "Mitigations (in-house and in conjunction with the Navy CSSP)", nameof(Mitigations) },
            i => i.Mitigations, (i, v) => i.Mitigations = v),
        new PoamColumn(PredisposingConditions, new[] { "Predisposing Conditions" },
            i => i.PredisposingConditions, (i, v) => i.PredisposingConditions = v),
        new PoamColumn(Severity,          new[] { nameof(Severity) },
            i => i.Severity, (i, v) => i.Severity = v),
        new PoamColumn(RelevanceOfThreat, new[] { "Relevance of Threat" },
            i => i.RelevanceOfThreat, (i, v) => i.RelevanceOfThreat = v),
        new PoamColumn(ThreatDescription, new[] { "Threat Description" },
            i => i.ThreatDescription, (i, v) => i.ThreatDescription = v),
        new PoamColumn(Likelihood,        new[] { nameof(Likelihood) },
            i => i.Likelihood, (i, v) => i.Likelihood = v),
        new PoamColumn(Impact,            new[] { nameof(Impact) },
            i => i.Impact, (i, v) => i.Impact = v),
        new PoamColumn(ImpactDescription,     new[] { "Impact Description" },
            i => i.ImpactDescription, (i, v) => i.ImpactDescription = v),
        new PoamColumn(ResidualRiskLevel,     new[] { "Residual Risk Level" },
            i => i.ResidualRiskLevel, (i, v) => i.ResidualRiskLevel = v),
        new PoamColumn(Recommendations,       new[] { nameof(Recommendations) },
            i => i.Recommendations, (i, v) => i.Recommendations = v),
        new PoamColumn(ResultingResidualRisk, new[] { "Resulting Residual Risk after Proposed Mitigations" },
            i => i.ResultingResidualRisk, (i, v) => i.ResultingResidualRisk = v),

        new PoamColumn(IdentifiedInCfoAudit,  new[] { "Identified in CFO Audit or other review" },
            i => i.IdentifiedInCfoAudit, (i, v) => i.IdentifiedInCfoAudit = v),

        new PoamColumn(PersonnelCostCode,      new[] { "Personnel Resources: Cost Code" },
            i => i.PersonnelCostCode, (i, v) => i.PersonnelCostCode = v),
        new PoamColumn(PersonnelFundedBaseHours, new[] { "Personnel Resources: Funded Base Hours" },
            i => i.PersonnelFundedBaseHours, (i, v) => i.PersonnelFundedBaseHours = v),
        new PoamColumn(PersonnelUnfundedBaseHours, new[] { "Personnel Resources: Unfunded Base Hours" },
            i => i.PersonnelUnfundedBaseHours, (i, v) => i.PersonnelUnfundedBaseHours = v),
        new PoamColumn(PersonnelNonFundingObstacle, new[] { "Personnel Resources: Non-Funding Obstacle" },
            i => i.PersonnelNonFundingObstacle, (i, v) => i.PersonnelNonFundingObstacle = v),
        new PoamColumn(PersonnelNonFundedObstacleOther, new[] { "Personnel Resources: Non-Funded Obstacle Other Reason" },
            i => i.PersonnelNonFundedObstacleOther, (i, v) => i.PersonnelNonFundedObstacleOther = v),
        new PoamColumn(NonPersonnelCostCode,   new[] { "Non-Personnel Resources: Cost Code" },
            i => i.NonPersonnelCostCode, (i, v) => i.NonPersonnelCostCode = v),
        new PoamColumn(NonPersonnelFundedAmount, new[] { "Non-Personnel Resources: Funded Amount" },
            i => i.NonPersonnelFundedAmount, (i, v) => i.NonPersonnelFundedAmount = v),
        new PoamColumn(NonPersonnelUnfundedAmount, new[] { "Non-Personnel Resources: Unfunded Amount" },
            i => i.NonPersonnelUnfundedAmount, (i, v) => i.NonPersonnelUnfundedAmount = v),
        new PoamColumn(NonPersonnelNonFundingObstacle, new[] { "Non-Personnel Resources: Non-Funding Obstacle" },
            i => i.NonPersonnelNonFundingObstacle, (i, v) => i.NonPersonnelNonFundingObstacle = v),
        new PoamColumn(NonPersonnelNonFundingObstacleOther, new[] { "Non-Personnel Resources: Non-Funding Obstacle Other reason", "Non-Personnel Resources: Non-Funding Obstacle Other Reason" },
            i => i.NonPersonnelNonFundingObstacleOther, (i, v) => i.NonPersonnelNonFundingObstacleOther = v),

        new PoamColumn(LegacyMilestonesText,  new[] { "Milestone with Completion Dates" },
            i => i.MilestonesText, (i, v) => i.MilestonesText = v),
        new PoamColumn(LegacyMilestoneChanges, new[] { "Milestone Changes" },
            i => i.MilestoneChanges, (i, v) => i.MilestoneChanges = v),
    };

    /// <summary>A milestone sub-column: its header and its accessors on a <see cref="PoamMilestone"/>.</summary>
    public sealed record MilestoneColumn(
        string Header,
        Func<PoamMilestone, string?> Get,
        Action<PoamMilestone, string?> Set);

    /// <summary>
    /// The milestone sub-columns. The scheduled and completion dates are normalized with
    /// <see cref="NormalizeDateText"/> when they are set.
    /// </summary>
    public static readonly IReadOnlyList<MilestoneColumn> MilestoneColumns = new[]
    {
        new MilestoneColumn("Milestone ID", m => m.Id, (m, v) => m.Id = v),
        new MilestoneColumn("Milestone Status", m => m.Status, (m, v) => m.Status = v),
        new MilestoneColumn("Milestone Description", m => m.Description, (m, v) => m.Description = v),
        new MilestoneColumn(
            "Milestone Status Comments", m => m.StatusComments, (m, v) => m.StatusComments = v),
        new MilestoneColumn(
            "Milestone Scheduled Completion Date",
            m => m.ScheduledDate, (m, v) => m.ScheduledDate = NormalizeDateText(v)),
        new MilestoneColumn(
            "Milestone Completion Date",
            m => m.CompletionDate, (m, v) => m.CompletionDate = NormalizeDateText(v)),
    };

    /// <summary>
    /// A marker inside an export order, not a column key: it has no entry in Columns, so HeaderFor
    /// throws on it, and it must be expanded into the MilestoneColumns headers before headers are
    /// looked up. The leading @ keeps it apart from every real key.
    /// </summary>
    public const string MilestoneBlock = "@Milestones";

    /// <summary>
    /// The export columns every known template (<see cref="Templates"/>) leads with, in order, with
    /// <see cref="MilestoneBlock"/> marking where the milestone block sits.
    /// </summary>
    private static readonly string[] CommonLeadingColumns =
    {
        PoamItemId, PoamStatus, Summary, Cvd, ControlsAps, SecurityChecks,
        DateIdentified, ScheduledCompletionDate, RiskAcceptExpirationDate, CompletionDate, MilestoneBlock,
        IdentificationSource, IdentificationSourceDetails, OfficeOrg, Comments, RawSeverity, DevicesAffected,
        Mitigations,
    };

    /// <summary>
    /// Order matters: DetectTemplate checks these in sequence, so Navy's signature is tried before
    /// Army's, and Air Force, whose signature is null, is reached only as the fallback. Each export
    /// order is CommonLeadingColumns followed by the layout's own tail. An empty override
    /// dictionary means each column uses its first header, which is why Navy's signature is the
    /// first Mitigations header.
    /// </summary>
    public static readonly IReadOnlyList<PoamTemplateDefinition> Templates = new[]
    {
        new PoamTemplateDefinition(
            PoamTemplate.Navy,
            "Navy",
            "Mitigations (in-house and in conjunction with the Navy CSSP)",
            CommonLeadingColumns.Concat([
                PredisposingConditions, Severity, RelevanceOfThreat,
                ThreatDescription, Likelihood, Impact, ImpactDescription, ResidualRiskLevel,
                ResultingResidualRisk, Recommendations,
                ResourcesRequired, ActualCost,
            ]).ToArray(),
            new Dictionary<string, string>()),
        new PoamTemplateDefinition(
            PoamTemplate.UsArmy,
            "Army",
            "Identified in CFO Audit or other review",
            CommonLeadingColumns
            .Concat([
                Severity, RelevanceOfThreat, Likelihood, Impact,
                ImpactDescription, ResidualRiskLevel, Recommendations,
                ResourcesRequired, ActualCost,
                IdentifiedInCfoAudit,
                PersonnelCostCode, PersonnelFundedBaseHours, PersonnelUnfundedBaseHours,
                PersonnelNonFundingObstacle, PersonnelNonFundedObstacleOther,
                NonPersonnelCostCode, NonPersonnelFundedAmount, NonPersonnelUnfundedAmount,
                NonPersonnelNonFundingObstacle, NonPersonnelNonFundingObstacleOther,
            ]).ToArray(),
            new Dictionary<string, string> { [Mitigations] = nameof(Mitigations) }),
        new PoamTemplateDefinition(
            PoamTemplate.AirForce,
            "Air Force",
            null,
            CommonLeadingColumns.Concat([
                Severity, RelevanceOfThreat, Likelihood, Impact, ImpactDescription,
                ResidualRiskLevel, Recommendations, ResourcesRequired, ActualCost,
            ]).ToArray(),
            new Dictionary<string, string>
            {
                [ControlsAps] = "Security Control Number (NC/NA controls only)",
                [Mitigations] = nameof(Mitigations),
            }),
    };

    /// <summary>The definition of <paramref name="template"/>'s layout, or the Air Force one when it has none.</summary>
    public static PoamTemplateDefinition TemplateFor(PoamTemplate template) =>
        Templates.FirstOrDefault(t => t.Template == template) ?? Templates.First(t => t.Template == PoamTemplate.AirForce);

    /// <summary>
    /// Identifies the workbook from the normalized headers it holds: the first template whose
    /// signature header is present wins, case-insensitively; a workbook with none of them is
    /// handled as Air Force.
    /// </summary>
    public static PoamTemplate DetectTemplate(IEnumerable<string> normalizedHeaders)
    {
        // The headers passed in must already be normalized; the set compares case-insensitively
        // and collapses repeated headers.
        var headers = normalizedHeaders.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The signature is normalized too, so both sides compare in the same form. For example, a
        // sheet with "Identified in CFO Audit or other review" and no Navy mitigations header
        // yields UsArmy, and a sheet with neither yields AirForce, because FirstOrDefault returns
        // null and the null-coalescing fallback applies.
        return Templates
            .FirstOrDefault(t => t.SignatureHeader is { } signature && headers.Contains(NormalizeHeader(signature)))
            ?.Template ?? PoamTemplate.AirForce;
    }

    /// <summary>The header a column carries on a template's sheet (the per-template override over the first known header).</summary>
    public static string HeaderFor(PoamTemplateDefinition template, string columnKey) =>
        template.HeaderOverrides.TryGetValue(columnKey, out var header) ? header : Columns.First(c => c.Key == columnKey).Headers[0];

    /// <summary>
    /// Canonical form for matching header text: line breaks are removed, each run of other
    /// whitespace becomes one space, and the ends are trimmed. Case is kept, since the lookups
    /// compare case-insensitively. Example: "Office /\tOrg " becomes "Office / Org", and
    /// "POA&amp;M\r\nStatus" becomes "POA&amp;MStatus" because the newline characters add no space.
    /// </summary>
    public static string NormalizeHeader(string header)
    {
        var hadWhiteSpace = false;
        var length = 0;
        // The output is never longer than the input, so a buffer of that size never needs to grow;
        // length counts the characters kept so far.
        var characters = new char[header.Length];

        foreach (var character in header)
        {
            // Checked before the whitespace test, so a line break neither writes a space nor
            // changes hadWhiteSpace: "A \nB" keeps one space, while "A\nB" joins to "AB".
            if (character is '\n' or '\r')
                continue;

            var isWhiteSpace = char.IsWhiteSpace(character);
            // The second and later whitespace characters of a run are dropped; tabs and other
            // Unicode spaces count as whitespace here.
            if (isWhiteSpace && hadWhiteSpace)
                continue;

            // Any whitespace that is kept is written as a plain space.
            characters[length++] = isWhiteSpace ? ' ' : character;
            // Updated for each kept character, so a non-space character ends the current run.
            hadWhiteSpace = isWhiteSpace;
        }

        // Because runs are already collapsed, Trim only drops the single space a run may leave at
        // either end.
        return new string(characters, 0, length).Trim();
    }

    /// <summary>
    /// Builds a fresh dictionary owned by the caller that maps each normalized header text to its
    /// column, case-insensitively. An import can then resolve a sheet header after normalizing it
    /// the same way. TryAdd keeps the first column that claims a text, so if two columns listed the
    /// same header, the later one would never be matched.
    /// </summary>
    public static Dictionary<string, PoamColumn> BuildHeaderLookup()
    {
        var lookup = new Dictionary<string, PoamColumn>(StringComparer.OrdinalIgnoreCase);
        // The two NonPersonnelNonFundingObstacleOther headers differ only in case, so the second
        // TryAdd finds the key already present and is skipped; both spellings still resolve to
        // that column.
        foreach (var column in Columns)
            foreach (var header in column.Headers)
                lookup.TryAdd(NormalizeHeader(header), column);
        return lookup;
    }

    /// <summary>
    /// Reads a cell into a date or null. Blank text and "N/A" in any case give null, numbers
    /// strictly between 1000 and 200000 are read as Excel OLE Automation serials (a cell holding
    /// 45000 goes through DateTime.FromOADate), and other text goes to the string parsers. Text
    /// that no parser accepts yields null rather than throwing.
    /// </summary>
    public static DateTime? ParseDate(string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || text.Equals("N/A", StringComparison.OrdinalIgnoreCase))
            return null;

        // Excel serial date (how CSV/XLSX export may emit them).
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial)
            && serial is > 1000 and < 200000)
        {
            // FromOADate throws ArgumentException for values outside its range; the catch sends
            // such text on to the string parsers instead of failing the read.
            try { return DateTime.FromOADate(serial); }
            catch (ArgumentException) { /* fall through */ }
        }

        // The invariant culture first, then the current culture.
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact))
            return exact;

        // Only text that the invariant culture rejects reaches here, so its result depends on the
        // machine's culture settings; a failure yields null.
        return DateTime.TryParse(text, out var invariant) ? invariant : null;
    }

    /// <summary>Round-trip formatting: M/d/yyyy everywhere, null when unset.</summary>
    public static string? FormatDate(DateTime? date) =>
        date?.ToString("M/d/yyyy", CultureInfo.InvariantCulture);

    /// <summary>Turns an Excel serial date into M/d/yyyy text; other text is returned unchanged.</summary>
    public static string? NormalizeDateText(string? text)
    {
        // Null, empty and whitespace-only text is returned unchanged rather than turned into null.
        if (string.IsNullOrWhiteSpace(text)) return text;
        // Uses the same serial range as ParseDate: 45000 is rewritten as a date, while 1000 or
        // below and 200000 or above are left as they are.
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial) && serial is > 1000 and < 200000)
        {
            // Uses the same format string and culture as FormatDate, so milestone dates and item
            // dates share one text form.
            try { return DateTime.FromOADate(serial).ToString("M/d/yyyy", CultureInfo.InvariantCulture); }
            catch (ArgumentException) { /* fall through */ }
        }
        // Non-numeric text, including a date already written as text, is kept verbatim and is not
        // reparsed or reformatted.
        return text;
    }

    /// <summary>A POA&amp;M column: its key, the header texts it is recognized by, and its accessors on a <see cref="PoamItem"/>.</summary>
    public sealed record PoamColumn(
        string Key,
        string[] Headers,
        Func<PoamItem, string?> Get,
        Action<PoamItem, string?> Set);

    /// <summary>A known template layout: its export column order, the header that identifies it and its renamed headers.</summary>
    public sealed record PoamTemplateDefinition(
        PoamTemplate Template,
        string DisplayName,
        string? SignatureHeader,
        string[] ExportColumns,
        IReadOnlyDictionary<string, string> HeaderOverrides);
}
