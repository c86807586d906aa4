using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.RemediationPlan.Models;

namespace VelriLio.Maui.RemediationPlan.ViewModels;

/// <summary>
/// One DataGrid row — a single <see cref="RemediationItem"/> plus its plan-level
/// context (RuleId/StigId/ScanStatus).
/// Edits push straight through to the model, and each one invokes the
/// edit callback so the owning <see cref="PlanFileViewModel"/> can react.
/// </summary>
public sealed class RemediationItemRow : ObservableObject
{
    private readonly Action<RemediationItemRow> _onEdited;

    /// <summary>
    /// The callback is called on every accepted edit and is not checked for null.
    /// </summary>
    public RemediationItemRow(RemediationItem item, PlanFileViewModel file, Action<RemediationItemRow> onEdited)
    {
        Item = item;
        File = file;
        _onEdited = onEdited;
    }

    public RemediationItem Item { get; }
    public PlanFileViewModel File { get; }

    /// <summary>The stamp written to <c>UpdatedBy</c> on every edit.</summary>
    internal string UpdatedByStamp { get; set; } = "";

    /// <summary>True when another row shares this VulnID.</summary>
    public bool IsDuplicate { get; internal set; }

    /// <summary>Plan-level RuleId, not set by editing a row.</summary>
    private string _ruleId = "";
    public string RuleId
    {
        get => _ruleId;
        internal set => SetProperty(ref _ruleId, value);
    }

    /// <summary>Plan-level StigId, not set by editing a row.</summary>
    private string _stigId = "";
    public string StigId
    {
        get => _stigId;
        internal set => SetProperty(ref _stigId, value);
    }

    /// <summary>Plan-level ScanStatus, not set by editing a row.</summary>
    private string _scanStatus = "";
    public string ScanStatus
    {
        get => _scanStatus;
        internal set => SetProperty(ref _scanStatus, value);
    }

    // ----- Bound, model-backed -----

    public string VulnId => Item.VulnId;
    public string FileName => File.FileName;
    public string FilePath => File.FilePath;

    /// <summary>
    /// Each setter reads the model's current value for comparison, so edits made elsewhere on the
    /// same item are respected.
    /// </summary>
    public string Status { get => Item.Status; set => SetField(Item.Status, value, v => Item.Status = v); }
    public string Action { get => Item.Action; set => SetField(Item.Action, value, v => Item.Action = v); }
    public string Category { get => Item.Category; set => SetField(Item.Category, value, v => Item.Category = v); }
    public string AssignedTo { get => Item.AssignedTo; set => SetField(Item.AssignedTo, value, v => Item.AssignedTo = v); }
    public string Poc { get => Item.Poc; set => SetField(Item.Poc, value, v => Item.Poc = v); }
    public string Ecd { get => Item.Ecd; set => SetField(Item.Ecd, value, v => Item.Ecd = v); }
    public string CompletedDate { get => Item.CompletedDate; set => SetField(Item.CompletedDate, value, v => Item.CompletedDate = v); }
    public string Resources { get => Item.Resources; set => SetField(Item.Resources, value, v => Item.Resources = v); }
    public string Details { get => Item.Details; set => SetField(Item.Details, value, v => Item.Details = v); }
    public string Mitigation { get => Item.Mitigation; set => SetField(Item.Mitigation, value, v => Item.Mitigation = v); }
    public string Comments { get => Item.Comments; set => SetField(Item.Comments, value, v => Item.Comments = v); }
    public string Title { get => Item.Title; set => SetField(Item.Title, value, v => Item.Title = v); }
    public string Severity { get => Item.Severity; set => SetField(Item.Severity, value, v => Item.Severity = v); }
    public string Source { get => Item.Source; set => SetField(Item.Source, value, v => Item.Source = v); }

    // ----- Read-only audit/context columns -----

    public string UpdatedBy => Item.UpdatedBy;

    // Read-only display string, in local time.
    public string LastUpdatedText
    {
        get
        {
            // A row never edited has no timestamp and shows an empty cell.
            var lastUpdated = Item.LastUpdatedUtc;
            return lastUpdated == null ? "" : lastUpdated.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        }
    }

    /// <summary>
    /// Shared write path for every editable column. It writes only on a real change, then stamps
    /// the audit fields and notifies the grid before the owner hears about it.
    /// </summary>
    private void SetField(string current, string value, Action<string> write, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        // A null from the binding is stored as an empty string, so clearing a cell and a cell that
        // was already empty compare equal and raise no edit.
        value ??= "";
        // Ordinal string equality: a change in case alone still counts as an edit.
        if (current == value)
        {
            return;
        }
        write(value);
        // The stamp is taken after the write, and the time is kept in UTC; only LastUpdatedText
        // converts to local time.
        Item.LastUpdatedUtc = DateTimeOffset.UtcNow;
        Item.UpdatedBy = UpdatedByStamp;
        // UpdatedBy and LastUpdatedText read from the model and have no setters, so they are
        // raised here by hand or the audit columns would go stale.
        OnPropertyChanged(propertyName);
        OnPropertyChanged(nameof(UpdatedBy));
        OnPropertyChanged(nameof(LastUpdatedText));
        // Runs last so the owner sees the model and audit fields already updated.
        _onEdited(this);
    }
}
