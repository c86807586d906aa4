#nullable disable
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// VM for the list "Bulk Update STIGs" form. Each
/// <see cref="BulkFieldViewModel"/> row holds its own Apply checkbox;
/// ApplyChanges walks the checked subset and hands it to onApply, then
/// closes the form.
/// </summary>
public sealed partial class ListBulkUpdateViewModel : ObservableObject
{
    private readonly Action<IReadOnlyList<BulkFieldViewModel>> _onApply;
    private readonly Action _onClosed;

    public ListBulkUpdateViewModel(
        string title,
        string subtitle,
        IEnumerable<BulkFieldViewModel> fields,
        Action<IReadOnlyList<BulkFieldViewModel>> onApply,
        Action onClosed)
    {
        Title = title;
        Subtitle = subtitle;
        Fields = new ObservableCollection<BulkFieldViewModel>(fields);
        _onApply = onApply;
        _onClosed = onClosed;
        // Fields arm only after the collection is built, so values set while the rows were being
        // filled never auto-check Apply; only later edits do.
        foreach (var f in Fields) f.Arm();
    }

    public string Title { get; }
    public string Subtitle { get; }
    public ObservableCollection<BulkFieldViewModel> Fields { get; }

    [ObservableProperty] private string statusMessage = "";

    [RelayCommand]
    private void ApplyChanges()
    {
        // Materialized with ToList so onApply gets a fixed snapshot that later Apply toggles
        // cannot change.
        var checkedFields = Fields.Where(f => f.Apply).ToList();
        // An empty selection keeps the form open with a message instead of calling onApply with
        // nothing.
        if (checkedFields.Count == 0)
        {
            StatusMessage = "Check at least one field to change.";
            return;
        }
        _onApply(checkedFields);
        // Closing runs only after onApply returns, so the callback still sees the open form's
        // rows.
        _onClosed();
    }

    [RelayCommand]
    private void Cancel() => _onClosed();
}
