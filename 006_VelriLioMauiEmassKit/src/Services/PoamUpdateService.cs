/*
 * Takes a point-in-time copy of a POA&M update item's field values and milestones, and defines the
 * field tables used to read those values. CaptureBaseline walks the All table and stores each
 * getter's result under that field's Key. It then copies each milestone into a snapshot and
 * attaches the finished baseline to the item. MilestoneFields pairs a reader for a live milestone
 * with one for its snapshot, so the same property can be read from both. The two records at the
 * top only carry data.
 */
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Pairs a check severity level with the message text shown for it.
/// </summary>
public sealed record ProjectCheckLine(ProjectCheckLevel Level, string Text);

/// <summary>
/// Registration and file name may be null; ItemIds is exposed read-only.
/// </summary>
public sealed record LoadedPoamInfo(
    string SystemName,
    string? ItRegistration,
    string? FileName,
    IReadOnlyCollection<string> ItemIds);

public static class PoamUpdateFields
{
    public static void CaptureBaseline(PoamUpdateItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // A new baseline is built on every call, so calling again replaces the earlier snapshot
        // instead of merging into it.
        var baseline = new PoamUpdateBaseline();
        // Each getter runs now and returns a string, so later edits to the item's properties do
        // not change the stored values.
        foreach (var field in All) baseline.Fields[field.Key] = field.Get(item);
        // Id is copied along with the five values that MilestoneFields reads. An item with no
        // milestones adds nothing here.
        foreach (var m in item.Milestones)
            baseline.Milestones.Add(new PoamUpdateMilestoneSnapshot
            {
                Id               = m.Id,
                Description      = m.Description,
                Status           = m.Status,
                StatusComments   = m.StatusComments,
                ScheduledDate    = m.ScheduledDate,
                CompletionDate   = m.CompletionDate,
            });
        // The baseline is assigned only after both loops finish, so an exception from a getter
        // leaves the item's previous Baseline in place.
        item.Baseline = baseline;
    }

    /// <summary>
    /// CaptureBaseline snapshots fields in this list's order. Key is the name a value is stored
    /// under in the baseline, and DisplayName is the label text. Adding an entry here is enough for
    /// that property to be captured.
    /// </summary>
    public static readonly IReadOnlyList<Field> All =
    [
        new Field("SecurityChecks",             "Security Checks",               i => i.SecurityChecks),
        new Field("Summary",                    "Summary",                       i => i.Summary),
        new Field("ControlVulnerabilityDescription", "Vulnerability Description", i => i.ControlVulnerabilityDescription),
        new Field("ControlsAps",                "Controls / APs",                i => i.ControlsAps),
        new Field("PoamStatus",                 "POA&M Status",                  i => i.PoamStatus),
        new Field("ScheduledCompletionDate",    "Scheduled Completion Date",     i => i.ScheduledCompletionDate),
        new Field("RiskAcceptExpirationDate",   "Risk Accepted Expiration Date", i => i.RiskAcceptExpirationDate),
        new Field("CompletionDate",             "Completion Date",               i => i.CompletionDate),
        new Field("DateIdentified",             "Date Identified",               i => i.DateIdentified),
        new Field("IdentificationSource",       "Identification Source",         i => i.IdentificationSource),
        new Field("IdentificationSourceDetails","Identification Source Details", i => i.IdentificationSourceDetails),
        new Field("OfficeOrg",                  "Office/Org",                    i => i.OfficeOrg),
        new Field("ResourcesRequired",          "Resources",                     i => i.ResourcesRequired),
        new Field("ActualCost",                 "Actual Cost",                   i => i.ActualCost),
        new Field("Comments",                   "Comments",                      i => i.Comments),
        new Field("RawSeverity",                "Raw Severity",                  i => i.RawSeverity),
        new Field("DevicesAffected",            "Devices Affected",              i => i.DevicesAffected),
        new Field("Mitigations",                "Mitigations",                   i => i.Mitigations),
        new Field("PredisposingConditions",     "Predisposing Conditions",       i => i.PredisposingConditions),
        new Field("Severity",                   "Severity",                      i => i.Severity),
        new Field("RelevanceOfThreat",          "Relevance of Threat",           i => i.RelevanceOfThreat),
        new Field("ThreatDescription",          "Threat Description",            i => i.ThreatDescription),
        new Field("Likelihood",                 "Likelihood",                    i => i.Likelihood),
        new Field("Impact",                     "Impact",                        i => i.Impact),
        new Field("ImpactDescription",          "Impact Description",            i => i.ImpactDescription),
        new Field("ResidualRiskLevel",          "Residual Risk Level",           i => i.ResidualRiskLevel),
        new Field("Recommendations",            "Recommendations",               i => i.Recommendations),
        new Field("ResultingResidualRisk",      "Resulting Residual Risk",       i => i.ResultingResidualRisk),
    ];

    /// <summary>
    /// Unlike Field, these entries have no key. Each entry reads one property from a live milestone
    /// and the same property from a snapshot, so the two can be set side by side.
    /// </summary>
    public static readonly IReadOnlyList<MilestoneField> MilestoneFields =
    [
        new MilestoneField("Description",     m => m.Description,     s => s.Description),
        new MilestoneField("Status",          m => m.Status,          s => s.Status),
        new MilestoneField("Status Comments", m => m.StatusComments,  s => s.StatusComments),
        new MilestoneField("Scheduled Date",  m => m.ScheduledDate,   s => s.ScheduledDate),
        new MilestoneField("Completion Date", m => m.CompletionDate,  s => s.CompletionDate),
    ];

    /// <summary>
    /// Get reads a single string property from an item and does no conversion of its own.
    /// </summary>
    public sealed record Field(string Key, string DisplayName, Func<PoamUpdateItem, string?> Get);
    public sealed record MilestoneField(
        string DisplayName,
        Func<PoamUpdateMilestone, string?> Get,
        Func<PoamUpdateMilestoneSnapshot, string?> GetSnapshot);
}
