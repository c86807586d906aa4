using Microsoft.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
    PoamUpdateViewModel? _vm;

    /// <summary>
    /// Code-behind only loads the XAML and its code-built row templates; the view's logic lives in
    /// the bound view model.
    /// </summary>
    public PoamUpdateView()
    {
        // Builds the XAML-declared controls; must run before any named element is accessed.
        this.InitializeComponent();
        ((DataGridTemplateColumn)proposalGrid.Columns[0]).CellContentTemplate = CreateCorrectionProposalTemplate();
        Resources["FillChoiceTemplate"] = CreateDefaultFillChoiceTemplate();
        Resources["BulkFieldTemplate"] = CreateBulkFieldTemplate();
        Loaded += OnViewLoaded;
    }

    private async void OnViewLoaded(object? sender, EventArgs e)
    {
        // A host's LazyView hands this view its own page's context, so the kit's view model is
        // resolved unless the host already bound one.
        if (BindingContext is not PoamUpdateViewModel)
            BindingContext = EmassKitServices.GetService<PoamUpdateViewModel>();

        if (BindingContext is PoamUpdateViewModel vm && !ReferenceEquals(vm, _vm))
        {
            _vm = vm;
            await vm.InitializeAsync();
        }
    }

    /// <summary>The row picked in the grid (or by the view model) opens in the editor beside it.</summary>
    private void OnItemSelected(object? sender, DataGridSelectionChangedEventArgs e)
    {
        if (itemsGrid.SelectedItem is PoamUpdateItem item && BindingContext is PoamUpdateViewModel vm)
            vm.PopulateDrawer(item);
    }

    /// <summary>Clearing the grid's selection clears the view model's, which hides the editor.</summary>
    private void OnCloseEditor(object? sender, EventArgs e) => itemsGrid.SelectedItem = null;
}
