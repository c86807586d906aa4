/*
 * Backs a modal checklist: the constructor copies the given items into an observable list,
 * SelectAll and SelectNone set every item's Include flag, and Apply hands the still-included items
 * to the apply callback before calling the close callback.
 */
#nullable disable
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// VM for the post-scan review modal — multi-select list with Apply / Cancel.
/// Apply calls <c>onApply</c> with the items the user left checked.
/// </summary>
public sealed partial class ScanReviewViewModel : ObservableObject
{
    private readonly Action<IReadOnlyList<ScanReviewItem>> _onApply;
    private readonly Action _onClosed;

    public ScanReviewViewModel(
        string title,
        string subtitle,
        IEnumerable<ScanReviewItem> items,
        Action<IReadOnlyList<ScanReviewItem>> onApply,
        Action onClosed)
    {
        Title = title;
        Subtitle = subtitle;
        _onApply = onApply;
        _onClosed = onClosed;
        // The items are copied once, so later changes to the source sequence do not reach this
        // list.
        Items = new ObservableCollection<ScanReviewItem>(items);
    }

    public string Title { get; }
    public string Subtitle { get; }
    public ObservableCollection<ScanReviewItem> Items { get; }

    [RelayCommand] private void SelectAll() { foreach (var i in Items) i.Include = true; }
    [RelayCommand] private void SelectNone() { foreach (var i in Items) i.Include = false; }

    [RelayCommand]
    private void Apply()
    {
        var selected = Items.Where(i => i.Include).ToList();
        // With nothing selected, the apply callback is skipped but the modal still closes, just as
        // Cancel does.
        if (selected.Count > 0) _onApply(selected);
        _onClosed();
    }

    [RelayCommand] private void Cancel() => _onClosed();
}
