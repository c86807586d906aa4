using System.ComponentModel;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.DataGridKit.Controls;

namespace VelriLio.Maui.Baseline.Views;

/// <summary>
/// The Host List tab of the baseline editor — the baseline hosts grid, its
/// update/remove toolbar, and the add/update drawer. Hosting the drawer in the
/// hosts tab (rather than the editor window) beside the host list lets the list stay
/// visible while it is open.
/// </summary>
public partial class BaselineHostListTab : ContentView
{
    private readonly EditorGridDrawer _drawer;
    private readonly BaselineTabEmptyState _emptyState;
    private BaselineEditorViewModel? _viewModel;

    public BaselineHostListTab()
    {
        InitializeComponent();

        _drawer = new EditorGridDrawer(
            hostListGrid,
            hostListToolbar,
            hostListDrawerColumn,
            hostListDrawerPanel,
            item => { if (item is HostSummaryRow host) _viewModel?.OpenHostSummaryDrawerCommand.Execute(host); },
            () => { if (_viewModel is not null) _viewModel.HostDrawer = null; });

        // Attaching on Loaded and detaching on Unloaded keeps the drawer's hooks tied to the
        // visual tree, so a tab that is unloaded and later reloaded re-attaches once instead of
        // stacking handlers.
        Loaded += (_, _) => _drawer.Attach();
        Unloaded += (_, _) => _drawer.Detach();

        // With no Baseline open the grid offers New and Browse; with one open and no hosts, the
        // two ways to add them.
        _emptyState = new BaselineTabEmptyState(hostListGrid, "This tab lists the Baseline's hosts.",
            vm => new GridEmptyState
            {
                Title = "No hosts yet",
                Message = "Add a host by hand, or add the hosts found in the loaded scans.",
                Actions = new[]
                {
                    new GridEmptyState.EmptyStateAction("Add Host", vm.OpenAddHostCommand, true, "Add a host to the baseline manually"),
                    new GridEmptyState.EmptyStateAction("Add/Update Hosts from Scans", vm.SyncFromAcasCommand, false, "Review hosts found in the loaded Nessus scans")
                }
            });
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Unhook the previous view model first; otherwise a replaced BindingContext would keep
        // driving this drawer and keep this tab alive through its event.
        if (_viewModel is not null)
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;

        _viewModel = BindingContext as BaselineEditorViewModel;
        if (_viewModel is null)
            return;

        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        _emptyState.Attach(_viewModel);

        // Reflect a drawer opened before this tab's handler existed.
        if (_viewModel.HostDrawer is not null)
        {
            hostDrawerView.BindingContext = _viewModel.HostDrawer;
            _drawer.SetOpen(true);
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The drawer is open exactly while HostDrawer is non-null; the close callback above clears
        // it to keep both sides in step. The drawer keeps its last host while closed: a context of
        // null would reset its pickers, which write the reset back into that host.
        if (e.PropertyName == nameof(BaselineEditorViewModel.HostDrawer))
        {
            if (_viewModel?.HostDrawer is { } hostDrawer) hostDrawerView.BindingContext = hostDrawer;
            _drawer.SetOpen(_viewModel?.HostDrawer != null);
        }
    }
}
