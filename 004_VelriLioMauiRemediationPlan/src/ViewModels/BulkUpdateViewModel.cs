/*
 * Drives a bulk-edit panel that writes chosen values onto a set of selected rows. Each
 * BulkFieldViewModel pairs a label, an option list and a checkbox with a setter delegate that
 * knows which row property to write. BulkUpdateViewModel builds a fixed field list from the
 * editor's option lists. On Apply it pushes every checked field's value into every row, reports
 * the counts through one callback, then closes through another.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelriLio.Maui.RemediationPlan.ViewModels;

/// <summary>
/// One field in the bulk-update panel: an apply checkbox + an input whose option list
/// comes from the editor. Editing the value checks the apply box, since changing a
/// field's value is the point of choosing it for update.
/// </summary>
public sealed partial class BulkFieldViewModel : ObservableObject
{
    /// <summary>
    /// Writes a value into one specific row property; the owning panel supplies it, so this class
    /// never knows which property it edits.
    /// </summary>
    private readonly Action<RemediationItemRow, string> _setter;

    public BulkFieldViewModel(string label, IEnumerable<string> options, Action<RemediationItemRow, string> setter, bool multiline = false)
    {
        Label = label;
        Options = new ObservableCollection<string>(options);
        Multiline = multiline;
        _setter = setter;
    }

    public string Label { get; }
    public ObservableCollection<string> Options { get; }
    public bool Multiline { get; }

    [ObservableProperty]
    private bool _apply;

    [ObservableProperty]
    private string _value = "";

    /// <summary>
    /// Runs only on an actual change, including clearing the text, so emptying a field also checks
    /// it and will write an empty string to every row.
    /// </summary>
    partial void OnValueChanged(string value) => Apply = true;

    /// <summary>
    /// A null Value is written as an empty string.
    /// </summary>
    public void ApplyTo(RemediationItemRow row) => _setter(row, Value ?? "");
}

public sealed partial class BulkUpdateViewModel : ObservableObject
{
    private readonly IReadOnlyList<RemediationItemRow> _rows;
    private readonly Action<int, int> _onApplied;
    private readonly Action _onClosed;

    public BulkUpdateViewModel(
        IReadOnlyList<RemediationItemRow> rows,
        RemediationPlanEditorViewModel editor,
        Action<int, int> onApplied,
        Action onClosed)
    {
        _rows = rows;
        _onApplied = onApplied;
        _onClosed = onClosed;

        // Six fields take the editor's option lists and the other five start with none; four
        // long-text fields are marked multiline.
        Fields = new ObservableCollection<BulkFieldViewModel>
        {
            new("Status", editor.StatusOptions, (r, v) => r.Status = v),
            new("Action", editor.ActionOptions, (r, v) => r.Action = v, multiline: true),
            new("Category", editor.CategoryOptions, (r, v) => r.Category = v),
            new("Assigned To", editor.AssignedToOptions, (r, v) => r.AssignedTo = v),
            new("POC", editor.PocOptions, (r, v) => r.Poc = v),
            new("ECD", editor.EcdOptions, (r, v) => r.Ecd = v),
            new("Completed Date", Array.Empty<string>(), (r, v) => r.CompletedDate = v),
            new("Resources", Array.Empty<string>(), (r, v) => r.Resources = v),
            new("Details", Array.Empty<string>(), (r, v) => r.Details = v, multiline: true),
            new("Mitigation", Array.Empty<string>(), (r, v) => r.Mitigation = v, multiline: true),
            new("Comments", Array.Empty<string>(), (r, v) => r.Comments = v, multiline: true),
        };
    }

    public ObservableCollection<BulkFieldViewModel> Fields { get; }

    public int SelectedCount => _rows.Count;
    public string HeaderText => SelectedCount == 1 ? "Update 1 selected item" : $"Update {SelectedCount} selected items";

    [RelayCommand]
    private void Apply()
    {
        // The checked fields are collected once so every row gets the same set; with 3 rows and 2
        // checked fields this makes 6 setter calls and reports (2, 3).
        var fields = Fields.Where(f => f.Apply).ToList();
        if (fields.Count > 0)
        {
            foreach (var row in _rows)
            {
                foreach (var field in fields) field.ApplyTo(row);
            }
            _onApplied(fields.Count, _rows.Count);
        }
        // No fields checked: nothing to apply — just close back to the list.
        _onClosed();
    }

    [RelayCommand]
    private void Cancel() => _onClosed();
}
