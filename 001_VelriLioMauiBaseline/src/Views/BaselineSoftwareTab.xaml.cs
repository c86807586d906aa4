using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.DataGridKit.Behaviors;
using VelriLio.Maui.DataGridKit.Selection;
using VelriLio.Maui.DataGridKit.Toolbar;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

/// <summary>
/// Software tab content of the baseline editor.
/// </summary>
public partial class BaselineSoftwareTab : ContentView
{
    private readonly EditorGridDrawer _drawer;
    private BaselineEditorViewModel? _viewModel;

    public BaselineSoftwareTab()
    {
        InitializeComponent();
        _drawer = new EditorGridDrawer(
            softwareGrid, softwareToolbar,
            softwareDrawerColumn, softwareDrawerPanel,
            item => { if (item is SoftwareItemViewModel s) _viewModel?.OpenSoftwareEditorCommand.Execute(s); },
            () => _viewModel?.CloseSoftwareEditorCommand.Execute(null));
        Loaded += (_, _) => _drawer.Attach();
        Unloaded += (_, _) => _drawer.Detach();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (_viewModel is not null)
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel = BindingContext as BaselineEditorViewModel;
        if (_viewModel is null) return;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        if (_viewModel.SoftwareEditor is not null)
            _drawer.SetOpen(true);
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BaselineEditorViewModel.SoftwareEditor))
            _drawer.SetOpen(_viewModel?.SoftwareEditor is not null);
    }
}
