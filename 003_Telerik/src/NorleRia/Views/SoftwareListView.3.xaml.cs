/*
 * Code-behind for a MAUI content view bound to a SoftwareListViewModel, which it reads from
 * BindingContext in each handler. On load it turns off multi-column sorting when the grid
 * viewmodel supports external sorting. It then strips every column headed "Show on SoftwareList"
 * from the application grid's column list and notifies bindings. The Save and Reset buttons
 * delegate to the viewmodel, with Reset gated by a check and a confirmation dialog.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using NorleRia.Models;
using NorleRia.ViewModels;
using NorleRia.ViewModels.Dialogs;
using VelriLio.Maui.Shared.Services;
using DataGridKit.Models;
using DataGridKit.Services;

namespace NorleRia.Views;

public partial class SoftwareListView : ContentView
{
    public SoftwareListView()
    {
        InitializeComponent();
        // Because the handler is attached here, sorting and column cleanup run on every Loaded
        // event, including when the view is reattached, not just once.
        Loaded += OnContentViewLoaded;
        Unloaded += OnContentViewUnloaded;
    }

    private void OnContentViewLoaded(object? sender, EventArgs e)
    {
        try
        {
            if (BindingContext is SoftwareListViewModel vm &&
                vm.DataGridViewModel is ISortableExternally sortable)
            {
                sortable.EnableMultiSort = false;
                System.Diagnostics.Debug.WriteLine("[SoftwareListView] DataGrid multi-sort disabled");
            }

            // Ensure the Show on SoftwareList column is hidden by default. Some viewmodels may attempt to auto-show
            // columns on load (for example NESS Software Inventory or other sources); always hide the column here so
            // the user doesn't see the radio buttons unexpectedly.
            if (BindingContext is SoftwareListViewModel vm2 && vm2.DataGridViewModel is Services.ApplicationDataGridViewModel appVm)
            {
                try
                {
                    // Safer approach: remove any existing "Show on software list" columns entirely when not on SoftwareList
                    var cols = appVm.Columns as System.Collections.Generic.List<DataGridKit.Models.DataGridColumn>;
                    if (cols != null)
                    {
                        var removed = new System.Collections.Generic.List<DataGridKit.Models.DataGridColumn>();
                        // Walking backwards keeps unvisited indices valid after RemoveAt; with
                        // matches at 1 and 3, removing 3 first leaves index 1 in place.
                        for (int i = cols.Count - 1; i >= 0; i--)
                        {
                            var c = cols[i];
                            // The header match is exact and case-sensitive, and null entries are
                            // skipped by the null-conditional access.
                            if (c?.Header == "Show on SoftwareList")
                            {
                                try { cols.RemoveAt(i); removed.Add(c); } catch { }
                            }
                        }

                        if (removed.Count > 0)
                        {
                            System.Diagnostics.Debug.WriteLine($"[SoftwareListView.OnContentViewLoaded] - Removed {removed.Count} 'Show on SoftwareList' column(s) from DataGrid (kept hidden entries in appState)");
                            // A plain List raises no change events, so this notification is what
                            // makes bindings refresh after removals.
                            try { appVm.OnPropertyChanged(nameof(appVm.Columns)); } catch { }
                        }
                    }
                    System.Diagnostics.Debug.WriteLine("[SoftwareListView] Enforced Show on SoftwareList hidden state");
                }
                catch { }
            }
            System.Diagnostics.Debug.WriteLine("[SoftwareListView] Loaded");
        }
        catch (Exception ex)
        {
            // This outer catch covers the sort step and the type checks; failures inside the
            // column cleanup are swallowed by the inner catch.
            System.Diagnostics.Debug.WriteLine($"[SoftwareListView.OnLoaded] - Error disabling multi-sort: {ex.Message}");
        }
    }

    private void OnContentViewUnloaded(object? sender, EventArgs e)
    {
        System.Diagnostics.Debug.WriteLine("[SoftwareListView] Unloaded");
    }

    private async void SaveButton_Clicked(object sender, EventArgs e)
    {
        if (BindingContext is not SoftwareListViewModel vm)
            return;

        var msg = vm.GetSoftwareListSaveMessage();

        // With no entries the message is built but never shown.
        if (vm.HasSoftwareListEntries)
        {
            await DisplayAlertAsync("Save to SoftwareList", msg, "OK");
        }
    }

    /// <summary>
    /// Resets the Software List back to placeholder with a confirmation dialog.
    /// </summary>
    private async void ResetButton_Clicked(object? sender, EventArgs? e)
    {
        if (BindingContext is not SoftwareListViewModel vm)
            return;
        // Returning early skips the confirmation prompt when the reset would change nothing.
        if (!vm.CanResetSoftwareList())
        {
            await DisplayAlertAsync("Reset", "No reset needed; Software List already in placeholder state.", "OK");
            return;
        }

        bool confirm = await DisplayAlertAsync(
            "Reset Software List",
            "This will remove all Software List entries and restore placeholder rows from NESSw_instructions.xlsx. Software Detection remains unchanged. Continue?",
            "Reset",
            "Cancel");

        // DisplayAlertAsync returns true only when the accept button, "Reset", is chosen.
        if (!confirm) return;

        await vm.ResetSoftwareListAsync();
    }
}
