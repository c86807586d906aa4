/*
 * Code-behind that ties this view to a CreateTrImportViewModel once it loads, and forwards the
 * remove button and the grid's selection to that view model. The view model comes from the
 * BindingContext a parent set or, failing that, from EmassKitServices. If neither yields one, an
 * alert is shown and both handlers do nothing.
 */
using Telerik.Maui.Controls.DataGrid;
using Microsoft.Maui.Storage;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class CreateTrImportView : ContentView
{
    public CreateTrImportView()
    {
        EmassKitTheme.EnsureDefaults();
        InitializeComponent();
        Loaded += OnViewLoaded;
    }

    private async void OnViewLoaded(object? sender, EventArgs e)
    {
        // BindingContext may already be set by a parent page. Only resolve if missing.
        if (BindingContext is not CreateTrImportViewModel)
            BindingContext = EmassKitServices.GetService<CreateTrImportViewModel>();

        // Checked again after the lookup, because the service may return null or no view model of
        // this type.
        if (BindingContext is not CreateTrImportViewModel)
        {
            await KitAlerts.ShowAsync(
                "EmassKit is not initialized",
                "The Create TR Import view model could not be resolved. Ensure builder.UseStigEmassKit(...) is called in MauiProgram.CreateMauiApp().");
        }
    }

    private void OnRemoveSelectedClicked(object? sender, EventArgs e)
    {
        if (BindingContext is CreateTrImportViewModel vm)
            vm.RemoveSelectedCommand.Execute(null);
    }

    private void OnEntrySelectionChanged(object? sender, DataGridSelectionChangedEventArgs e)
    {
        if (BindingContext is not CreateTrImportViewModel vm)
            return;

        // With several rows selected, only the first TrImportEntry becomes SelectedEntry. Clearing
        // the selection leaves the previous SelectedEntry in place, because null is never
        // assigned.
        var first = trImportGrid.SelectedItems?.OfType<TrImportEntry>().FirstOrDefault();
        if (first is not null)
            vm.SelectedEntry = first;
    }
}
