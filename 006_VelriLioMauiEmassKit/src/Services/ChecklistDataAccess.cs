using VelriLio.Maui.EmassKit.Abstractions;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The kit's one way to the host's checklist rows (<see cref="IChecklistDataProvider"/>), with the
/// fields the POA&amp;M screens copy from them and the AP rule statuses the test-result screens use.
/// </summary>
public sealed class ChecklistDataAccess
{
    private readonly IChecklistDataProvider _provider;
    private readonly EmassKitOptions _options;

    /// <summary>The fields a checklist row offers, the identifiers first.</summary>
    public IReadOnlyList<VulnerabilityField> VulnerabilityFields { get; } =
    [
        new("VulnId", "Vuln ID", r => r.VulnId),
        new("RuleId", "Rule ID", r => r.RuleId),
        new("StigId", "STIG ID", r => r.StigId),
        new("Title", "Title", r => r.Title),
        new("Severity", "Severity", r => r.Severity),
        new("Discussion", "Discussion", r => r.Discussion),
        new("FindingDetails", "Finding Details", r => r.FindingDetails),
        new("FindingComments", "Comments", r => r.FindingComments),
        new("Mitigation", "Mitigation", r => r.Mitigation),
        new("Fix", "Fix Text", r => r.Fix),
        new("Control", "Control", r => r.Control),
        new("Cci", "CCI", r => r.Cci),
    ];

    /// <summary>The fields that can name a POA&amp;M's Security Checks.</summary>
    public IReadOnlyList<VulnerabilityField> SecurityCheckFields => VulnerabilityFields.Take(3).ToList();

    public ChecklistDataAccess(IChecklistDataProvider provider, EmassKitOptions options)
    {
        _provider = provider;
        _options = options;
        _provider.DataChanged += (s, e) => DataChanged?.Invoke(this, e);
    }

    public event EventHandler? DataChanged;

    public bool IsAvailable => _provider.IsAvailable;
    public bool CanEverBeAvailable => _provider.CanEverBeAvailable;
    public bool CanShowChecklist => _provider.CanShowChecklist;
    public bool UseRev5Ap => _options.UseRev5Ap;

    public Task<IReadOnlyList<ChecklistRuleRow>> GetRowsAsync(CancellationToken ct = default) => _provider.GetRowsAsync(ct);

    /// <summary>
    /// One status per rule and AP, over every host's row: a rule fails when any host has it Open,
    /// passes when every host reviewed it, and is otherwise not reviewed. Rows with no AP are skipped.
    /// </summary>
    public async Task<IReadOnlyList<ApRuleStatus>> GetApRuleStatusesAsync(CancellationToken ct = default)
    {
        var rows = await GetRowsAsync(ct);
        return rows
            .Select(r => (Ap: (UseRev5Ap ? r.Rev5Ap : r.Ap)?.Trim(), Row: r))
            .Where(x => !string.IsNullOrEmpty(x.Ap))
            .GroupBy(x => (x.Ap!, x.Row.RuleId ?? x.Row.VulnId))
            .Select(g =>
            {
                var open = g.Where(x => x.Row.Status == "Open").Select(x => x.Row.Hostname).Where(h => !string.IsNullOrEmpty(h)).Distinct().ToList();
                var status = g.Any(x => x.Row.Status == "Open") ? RuleComplianceStatus.Fails
                    : g.All(x => x.Row.Status is "NotAFinding" or "Not_Applicable") ? RuleComplianceStatus.Passes
                    : RuleComplianceStatus.NotReviewed;
                var first = g.First().Row;
                return new ApRuleStatus(g.Key.Item1, first.StigId, first.RuleId, status,
                    open.Count > 0 ? "Open on " + string.Join(", ", open) : null, first.Title);
            })
            .ToList();
    }

    public Task ShowChecklistAsync(IReadOnlyList<string> ruleIds) => _provider.ShowChecklistAsync(ruleIds);
}
