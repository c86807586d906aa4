namespace VelriLio.Maui.EmassKit.Abstractions;

/// <summary>
/// The host's checklist (CKL) findings, as the kit reads them through <see cref="Services.ChecklistDataAccess"/>.
/// </summary>
public interface IChecklistDataProvider
{
    /// <summary>Whether checklist rows are loaded now.</summary>
    bool IsAvailable { get; }

    /// <summary>Whether this host can ever supply checklist rows.</summary>
    bool CanEverBeAvailable { get; }

    /// <summary>Whether the host can show a checklist's rules on its own screen.</summary>
    bool CanShowChecklist { get; }

    /// <summary>Raised when the loaded rows change.</summary>
    event EventHandler? DataChanged;

    /// <summary>Every loaded checklist row.</summary>
    Task<IReadOnlyList<ChecklistRuleRow>> GetRowsAsync(CancellationToken ct = default);

    /// <summary>Shows the host's checklist view filtered to these rule ids.</summary>
    Task ShowChecklistAsync(IReadOnlyList<string> ruleIds);
}

/// <summary>The provider a host without checklists gets: nothing is ever loaded.</summary>
public sealed class NullChecklistDataProvider : IChecklistDataProvider
{
    public bool IsAvailable => false;
    public bool CanEverBeAvailable => false;
    public bool CanShowChecklist => false;
    public event EventHandler? DataChanged { add { } remove { } }
    public Task<IReadOnlyList<ChecklistRuleRow>> GetRowsAsync(CancellationToken ct = default) =>
        Task.FromResult<IReadOnlyList<ChecklistRuleRow>>(Array.Empty<ChecklistRuleRow>());
    public Task ShowChecklistAsync(IReadOnlyList<string> ruleIds) => Task.CompletedTask;
}

/// <summary>Whether a rule passes or fails on its checklist rows.</summary>
public enum RuleComplianceStatus
{
    Passes,
    Fails,
    NotReviewed,
}

/// <summary>One rule's result under an AP.</summary>
public sealed record ApRuleStatus(
    string ApAcronym, string? StigId, string? RuleId, RuleComplianceStatus Status, string? FailureSummary, string? Title);

/// <summary>A checklist field the kit can copy into a POA&amp;M item.</summary>
public sealed record VulnerabilityField(string Key, string DisplayName, Func<ChecklistRuleRow, string?> Getter)
{
    public string? Get(ChecklistRuleRow row) => Getter(row);
}
