/*
 * Code-behind that resolves its view model from the MAUI service container when none is bound,
 * then copies the scan grid's first selected row into that view model.
 */
using CommunityToolkit.Mvvm.Input;
using System.Data;
using System.Linq;
using NorleRia.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;
using Microsoft.Extensions.DependencyInjection; // GetService
using Microsoft.Maui.Controls;                   // ContentView, RowDefinition, ColumnDefinition, BindableProperty
using Telerik.Maui.Controls;

public partial class FindingHistoryView : ContentView
{
    public FindingHistoryView()
    {
        InitializeComponent();
        Loaded += OnViewLoaded;
    }

    private void OnViewLoaded(object? sender, EventArgs e)
    {
        // Keeps a view model already set by a parent binding instead of replacing it.
        if (BindingContext is FindingHistoryViewModel) return;
        if (Handler?.MauiContext?.Services?.GetService<FindingHistoryViewModel>() is { } vm)
        {
            BindingContext = vm;
        }
    }

    private void OnScanSelectionChanged(object? sender, DataGridSelectionChangedEventArgs e)
    {
        if (BindingContext is not FindingHistoryViewModel vm)
            return;

        var row = scansGrid.SelectedItems
            .OfType<DataRowView>()
            .FirstOrDefault();

        // Cells are read by column name; with no selected row the ID becomes null and the name
        // empty.
        vm.SelectedScanId = row?["Scan ID"] as string;
        vm.SelectedScanName = row?["File"] as string ?? string.Empty;
    }
}
