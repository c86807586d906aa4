using Microsoft.Extensions.DependencyInjection;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    public BaselineEditorView()
    {
        InitializeComponent();
        // The Excel import and compare popups list their column mappings with one row template.
        BindableLayout.SetItemTemplate(excelImportMappings, CreateExcelFieldMappingTemplate());
        BindableLayout.SetItemTemplate(compareMappings, CreateExcelFieldMappingTemplate());
    }

    /// <summary>
    /// Chains to the parameterless constructor so the XAML is loaded before the view model is
    /// bound.
    /// </summary>
    public BaselineEditorView(BaselineEditorViewModel vm) : this()
    {
        BindingContext = vm;
    }

    /// <summary>A chip with a filter key toggles the test plan's scan filter to its hosts.</summary>
    private void OnStatusChipTapped(object? sender, TappedEventArgs e)
    {
        if (BindingContext is BaselineEditorViewModel vm
            && (sender as BindableObject)?.BindingContext is StatusChipViewModel { FilterKey: { } key } chip)
            vm.ScanCardFilter = chip.IsActive ? null : key;
    }

    /// <summary>A STIG picked in the test plan's list opens its drawer.</summary>
    private void OnTestplanStigSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (BindingContext is BaselineEditorViewModel vm && e.CurrentSelection.FirstOrDefault() is TestplanStigRow row)
            vm.OpenTestplanDrawerCommand.Execute(row);
    }
}
