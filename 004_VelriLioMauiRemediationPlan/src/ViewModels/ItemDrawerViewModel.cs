using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelriLio.Maui.RemediationPlan.ViewModels;

/// <summary>
/// Read-only detail panel for one checklist row, with vulnerability and POAM detail
/// fields supplied by optional lookups.
/// </summary>
public sealed partial class ItemDrawerViewModel : ObservableObject
{
    private readonly Action _onClosed;

    public ItemDrawerViewModel(
        RemediationItemRow row,
        RemediationPlanEditorViewModel editor,
        Action onClosed,
        Func<string, IReadOnlyList<KeyValuePair<string, string>>>? vulnerabilityDetailLookup = null,
        Func<string, IReadOnlyList<KeyValuePair<string, string>>>? poamDetailLookup = null)
    {
        Row = row;
        Editor = editor;
        _onClosed = onClosed;

        // Both lookups are keyed by the row's VulnId and run only here. The two lists are filled
        // once and never refreshed while the drawer is open.
        PopulateInfoFields(VulnFields, vulnerabilityDetailLookup, row.VulnId);
        PopulateInfoFields(PoamFields, poamDetailLookup, row.VulnId);
    }

    public RemediationItemRow Row { get; }
    public RemediationPlanEditorViewModel Editor { get; }

    public ObservableCollection<DrawerInfoField> VulnFields { get; } = new();
    public ObservableCollection<DrawerInfoField> PoamFields { get; } = new();

    /// <summary>True once the editor has enrichment enabled.</summary>
    public bool ShowEnrichment => Editor.EnrichmentEnabled;

    public bool HasVulnFields => VulnFields.Count > 0;
    public bool NoVulnFields => VulnFields.Count == 0;
    public bool HasPoamFields => PoamFields.Count > 0;
    public bool NoPoamFields => PoamFields.Count == 0;

    private static void PopulateInfoFields(
        ObservableCollection<DrawerInfoField> target,
        Func<string, IReadOnlyList<KeyValuePair<string, string>>>? lookup,
        string vulnId)
    {
        // A missing lookup or a blank VulnId leaves the list empty, so NoVulnFields or
        // NoPoamFields is true.
        if (lookup is null || string.IsNullOrWhiteSpace(vulnId)) return;
        var fields = lookup(vulnId);
        // A null result from the lookup is treated the same as no fields.
        if (fields is null) return;
        // Entries keep the lookup's order and duplicate keys stay as separate entries. Null values
        // are shown as "".
        foreach (var kvp in fields)
            target.Add(new DrawerInfoField(kvp.Key, kvp.Value ?? ""));
    }

    [RelayCommand]
    private void Close() => _onClosed();

    /// <summary>
    /// Flat "Label: value" dump of the row's non-empty fields, one per line, so the
    /// whole item can be copied in one tap.
    /// </summary>
    public string BuildDrawerText()
    {
        var sb = new StringBuilder();
        void Add(string label, string? value)
        {
            // Whitespace-only values are skipped, so a row with no filled fields yields "".
            if (!string.IsNullOrWhiteSpace(value))
                sb.AppendLine($"{label}: {value}");
        }

        // AppendLine ends every line, including the last, with Environment.NewLine.
        Add("Vulnerability ID", Row.VulnId);
        Add("Title", Row.Title);
        Add("Severity", Row.Severity);
        Add("Source", Row.Source);
        Add("Status", Row.Status);
        Add("Action", Row.Action);
        Add("Category", Row.Category);
        Add("Assigned To", Row.AssignedTo);
        Add("POC", Row.Poc);
        Add("ECD", Row.Ecd);
        Add("Completed", Row.CompletedDate);
        Add("Resources", Row.Resources);
        Add("Details", Row.Details);
        Add("Mitigation", Row.Mitigation);
        Add("Comments", Row.Comments);
        Add("File", Row.FilePath);
        Add("Last Updated", Row.LastUpdatedText);
        Add("Updated By", Row.UpdatedBy);

        // Vulnerability details and POAM fields are left out of the copied block.
        return sb.ToString();
    }
}
