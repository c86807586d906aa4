using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

public partial class PoamUpdateViewModel : ObservableObject
{
    partial void OnSelectedRecentFileChanged(string? value)
    {
        // Model writes and store refreshes from the Compare tab bump the view model's
        // recent-file selection. Those prime the picker without reloading a project —
        // explicit opens (picker, drop, macro page) load the file themselves.
        if (_suppressRecentSelection)
        {
            return;
        }

        if (string.IsNullOrEmpty(value))
        {
            // The picker placeholder (or settings clear) resets the picker and should close
            // an open workbook too. Re-check on the next main-thread turn — it deselects
            // before the selection is primed, and explicit path changes must not close.
            if (IsLoaded)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Re-read the live selection rather than the captured empty value, so a path
                    // primed in the meantime keeps the workbook open.
                    if (string.IsNullOrEmpty(SelectedRecentFile) && IsLoaded)
                    {
                        CloseDocument();
                    }
                });
            }
            return;
        }

        var path = value;
        // Capture the value now; the load runs on a later main-thread turn, and by then the
        // property may already hold a different path.
        MainThread.BeginInvokeOnMainThread(async () => await LoadFileAsync(path));
    }

    partial void OnDefaultsChanged(PoamUpdateDefaults value)
    {
        // Both index properties are derived from Defaults, so a new defaults object must raise
        // their change notifications for the pickers to rebind.
        OnPropertyChanged(nameof(DateIdentifiedSourceIndex));
        OnPropertyChanged(nameof(SecurityChecksFieldIndex));
    }

    partial void OnSelectedItemChanged(PoamUpdateItem? value)
    {
        // Changes, problems and milestone notes all describe the selected item; each view is
        // rebuilt on every selection, including a switch to null.
        RefreshSelectedChanges();
        RefreshSelectedProblems();
        RefreshSelectedMilestones();
        OnPropertyChanged(nameof(SelectedIsExisting));
    }

    /// <summary>
    /// Either toggle can narrow the picker, so both feed the same filter pass, which reads the
    /// current values of both flags.
    /// </summary>
    partial void OnOnlyOngoingPoamItemsChanged(bool value) => ApplyPoamPickerFilter();
    partial void OnOnlyFixedPoamItemsChanged(bool value) => ApplyPoamPickerFilter();

    partial void OnValuePickerFilterChanged(string? value) => ApplyValuePickerFilter();
    partial void OnShowOnlyRequiredFindingsChanged(bool value) => ApplyFindingFilter();
}
