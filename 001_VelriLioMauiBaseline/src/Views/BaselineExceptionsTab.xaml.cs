/*
 * Keeps a grid's side editor drawer in step with the bound view model's ExceptionEditorItem. Row
 * clicks and drawer closes call the view model's open and close commands, and its property changes
 * open or close the drawer. The drawer attaches on Loaded and detaches on Unloaded.
 */
using System.ComponentModel;
using Microsoft.Maui.Controls;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.Baseline.Models;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.Baseline.Views;

/// <summary>
/// Baseline Exceptions tab: Add button, toolbar (Update / Delete) and a
/// Vuln ID / Type / Comment grid. Click a row to open the edit pane on the right.
/// </summary>
public partial class BaselineExceptionsTab : ContentView
{
    private readonly EditorGridDrawer _drawer;

    public BaselineExceptionsTab()
    {
        InitializeComponent();
        // The callbacks read _viewModel when they run, so they follow the current BindingContext
        // and do nothing while none is bound.
        _drawer = new EditorGridDrawer(
            exceptionsGrid, exceptionsToolbar,
            exceptionsDrawerColumn, exceptionsDrawerPanel,
            item => { if (item is ExceptionEntry e) _viewModel?.OpenExceptionEditorCommand.Execute(e); },
            () => { if (_viewModel is not null) _viewModel.CloseExceptionEditorCommand.Execute(null); });

        Loaded += (_, _) => _drawer.Attach();
        Unloaded += (_, _) => _drawer.Detach();
    }

    private VelriLio.Maui.Baseline.ViewModels.BaselineEditorViewModel? _viewModel;

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Unsubscribe from the old view model so it can no longer drive this drawer.
        if (_viewModel is not null)
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel = BindingContext as VelriLio.Maui.Baseline.ViewModels.BaselineEditorViewModel;
        if (_viewModel is null) return;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        // An item set before binding raises no change event, so the drawer is synced here.
        if (_viewModel.ExceptionEditorItem is not null)
            _drawer.SetOpen(true);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_viewModel.ExceptionEditorItem))
            _drawer.SetOpen(_viewModel?.ExceptionEditorItem is not null);
    }
}
