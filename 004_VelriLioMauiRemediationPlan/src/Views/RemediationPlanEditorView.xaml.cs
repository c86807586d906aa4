using Microsoft.Maui.Layouts;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Maui.RemediationPlan.ViewModels;
using Telerik.Maui.Controls.Data;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.RemediationPlan.Views;

/// <summary>The remediation-plan editor: a Telerik data grid of plan items with a row-details drawer, the Bulk
/// Update and Add Items overlays above it, and the "in multiple files" filter that narrows the grid to items whose
/// vulnerability ID appears in more than one open plan.</summary>
public partial class RemediationPlanEditorView : ContentView
{
    private const double DefaultDrawerWidth = 420; // Initial drawer width.
    private double _drawerWidth = DefaultDrawerWidth; // Tracks a user-resized drawer width across open/close.
    private bool _handlingSelection; // Guards against re-entry while a selection opens the drawer.
    private RemediationPlanEditorViewModel? _subscribedVm;
    private bool _duplicatesCardHover;

    public RemediationPlanEditorView()
    {
        InitializeComponent();
        Loaded += OnViewLoaded; Unloaded += OnViewUnloaded;
        // Turning the toolbar's "Details on row click" toggle off closes an open drawer.
        planToolbar.DetailsOnRowClickChanged += OnDetailsOnRowClickChanged;
    }

    /// <summary>The view's ViewModel, or null while the binding context is something else.</summary>
    private RemediationPlanEditorViewModel? Vm => BindingContext as RemediationPlanEditorViewModel;

    private void OnViewLoaded(object? sender, EventArgs e)
    {
        // When no ViewModel was bound, resolve it from the registered services.
        if (BindingContext is not RemediationPlanEditorViewModel)
        {
            // If no service is registered, the existing binding context is kept rather than
            // replaced with null.
            BindingContext = RemediationPlanServices.GetService<RemediationPlanEditorViewModel>() ?? BindingContext;
        }

        // Subscribe once per ViewModel instance. Loaded can fire again after Unloaded, and
        // unsubscribing the previous instance keeps two ViewModels from driving the same view.
        if (Vm is { } vm && !ReferenceEquals(_subscribedVm, vm))
        {
            if (_subscribedVm is not null) _subscribedVm.PropertyChanged -= OnVmPropertyChanged;
            vm.PropertyChanged += OnVmPropertyChanged;
            _subscribedVm = vm;
            if (!vm.EnrichmentEnabled) // Without enrichment these columns have no data → drop them
            {
                grid.Columns.Remove(ruleIdColumn);
                grid.Columns.Remove(stigIdColumn);
                grid.Columns.Remove(scanStatusColumn);
            }
            SyncDrawer(vm); // Initial sync — no property change has fired yet.
            SyncBulkUpdate(vm);
            SyncAddItems(vm);
            ApplyDuplicatesFilter(vm.ShowDuplicatesOnly);
            ApplyEmptyState(vm);
            SyncDuplicatesEmpty(vm);
            SyncDuplicatesCard();
        }
    }

    private void OnDetailsOnRowClickChanged(object? sender, bool on)
    {
        if (!on) Vm?.CloseDrawerCommand.Execute(null);
    }

    // The "in multiple files" summary card: hover and the filter state (the VM notifies ShowDuplicatesOnly) drive
    // its border and its action label here.
    private void OnDuplicatesCardPointerEntered(object? sender, PointerEventArgs e) { _duplicatesCardHover = true; SyncDuplicatesCard(); }
    private void OnDuplicatesCardPointerExited(object? sender, PointerEventArgs e) { _duplicatesCardHover = false; SyncDuplicatesCard(); }

    private void SyncDuplicatesCard()
    {
        var on = Vm?.ShowDuplicatesOnly == true;
        // Hover and the active filter both highlight the border. Only the active filter thickens
        // it to 2, so hover never looks like the filter is on.
        duplicatesCard.SetDynamicResource(Border.StrokeProperty, on || _duplicatesCardHover ? "RadPrimaryColor" : "RadBorderColor");
        duplicatesCard.StrokeThickness = on ? 2 : 1;
        duplicatesCardAction.Text = on ? "Show all items" : "Show only these";
    }

    /// <summary>Show the "no vulnerability ID is in more than one file" empty state while the in-multiple-files
    /// filter is on, items exist, and none of them is a duplicate.</summary>
    private void SyncDuplicatesEmpty(RemediationPlanEditorViewModel vm)
    {
        // TotalItems > 0 leaves an empty plan to the grid's own empty-state template, so the two
        // empty states never show together.
        var empty = vm.ShowDuplicatesOnly && vm.DuplicateIdCount == 0 && vm.TotalItems > 0;
        // The empty-state content is built once, on first need. After that only its visibility
        // changes.
        if (empty && duplicatesEmpty.Content is null)
        {
            duplicatesEmpty.Content = new GridEmptyState
            {
                Title = "No vulnerability ID is in more than one file",
                Message = "The \"in multiple files\" card shows only the IDs that appear in two or more open plans. None do, so there is nothing to show.",
                Actions = new[] { new GridEmptyState.EmptyStateAction("Clear filter", vm.ToggleDuplicatesFilterCommand, IsPrimary: true) },
            };
        }
        duplicatesEmpty.IsVisible = empty;
    }

    // The grid's empty-state template, rebuilt when the open-plan state flips: a plan without items → "Add Item";
    // no plan → start a new plan or open existing ones.
    private bool? _emptyForFiles;

    private static readonly string[] PlanSteps = ["Start a new plan, or open plans you have", "Add items, one per vulnerability ID", "Fill in each item's status, action, mitigation and dates"];

    private void ApplyEmptyState(RemediationPlanEditorViewModel vm)
    {
        var hasFiles = vm.HasFiles;
        // _emptyForFiles starts as null, so the first call always builds a template whichever way
        // HasFiles is set.
        if (_emptyForFiles == hasFiles) return; // Re-apply only when the file-presence state flips.
        _emptyForFiles = hasFiles;
        // hasFiles is captured when the template is built, which is why the template is rebuilt
        // whenever the state flips instead of reading the ViewModel later.
        grid.EmptyContentTemplate = new DataTemplate(() => hasFiles
            ? new GridEmptyState
            {
                Title = "No items yet",
                Message = "The open plan has no items. Add one for each vulnerability ID you are tracking; the plan saves as you work.",
                Steps = PlanSteps,
                CurrentStep = 2,
                Actions = new[] { new GridEmptyState.EmptyStateAction("Add Item", vm.AddItemCommand, IsPrimary: true) },
            }
            : new GridEmptyState
            {
                Title = "No remediation plan is open",
                Message = "A remediation plan records what is being done about each vulnerability: its status, the action, mitigations and dates. Open several to see them together.",
                Steps = PlanSteps,
                CurrentStep = 1,
                Actions = new[]
                {
                    new GridEmptyState.EmptyStateAction("New Plan", vm.NewPlanCommand, IsPrimary: true, "Start a new remediation plan"),
                    new GridEmptyState.EmptyStateAction("Open Plans", vm.OpenFilesCommand, IsPrimary: false, "Open one or more plans (.json, or legacy .xml)"),
                },
            });
    }

    private void OnViewUnloaded(object? sender, EventArgs e)
    {
        // Clearing _subscribedVm makes the next Loaded subscribe again and re-run the initial
        // sync.
        if (_subscribedVm is not null) { _subscribedVm.PropertyChanged -= OnVmPropertyChanged; _subscribedVm = null; }
    }

    private void OnVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not RemediationPlanEditorViewModel vm) return;
        switch (e.PropertyName)
        {
            case nameof(RemediationPlanEditorViewModel.Drawer): SyncDrawer(vm); break;
            case nameof(RemediationPlanEditorViewModel.BulkUpdate): SyncBulkUpdate(vm); break;
            case nameof(RemediationPlanEditorViewModel.AddItems): SyncAddItems(vm); break;
            // Toggling the filter updates the grid predicate, the duplicates empty state and the
            // summary card together, matching the initial sync on load.
            case nameof(RemediationPlanEditorViewModel.ShowDuplicatesOnly): ApplyDuplicatesFilter(vm.ShowDuplicatesOnly); SyncDuplicatesEmpty(vm); SyncDuplicatesCard(); break;
            // A change to either count can make or end the "no duplicates" state, so both re-check
            // it.
            case nameof(RemediationPlanEditorViewModel.TotalItems):
            case nameof(RemediationPlanEditorViewModel.DuplicateIdCount): SyncDuplicatesEmpty(vm); break;
            case nameof(RemediationPlanEditorViewModel.HasFiles): ApplyEmptyState(vm); break;
        }
    }

    private void OnGridSelectionChanged(object? sender, DataGridSelectionChangedEventArgs e)
    {
        if (_handlingSelection) return;
        var vm = Vm;
        if (vm is null) return;
        if (!planToolbar.DetailsOnRowClick) return; // Details on row click off → selection only.
        if (VelriLio.Maui.DataGridKit.Selection.GridInput.IsShiftPressed()) return; // Shift extends the selection without opening the drawer.
        if (e.AddedItems?.OfType<RemediationItemRow>().FirstOrDefault() is not { } row) return;
        // The flag is reset in finally so that an exception from OpenDrawer cannot leave selection
        // handling switched off for good.
        _handlingSelection = true;
        try { vm.OpenDrawer(row); }
        finally { _handlingSelection = false; }
    }

    /// <summary>
    /// ShowDrawer and HideDrawer return early when already in the target state, so repeated Drawer
    /// notifications are harmless. The drawer keeps its last item while closed: a context of null would reset its pickers, which
    /// write the reset back into that item.
    /// </summary>
    private void SyncDrawer(RemediationPlanEditorViewModel vm) { if (vm.Drawer is not null) { drawerPanel.BindingContext = vm.Drawer; ShowDrawer(); } else HideDrawer(); }
    private void SyncBulkUpdate(RemediationPlanEditorViewModel vm) { bulkUpdateOverlay.BindingContext = vm.BulkUpdate; bulkUpdateOverlay.IsVisible = vm.BulkUpdate is not null; }
    private void SyncAddItems(RemediationPlanEditorViewModel vm) { addItemsOverlay.BindingContext = vm.AddItems; addItemsOverlay.IsVisible = vm.AddItems is not null; }

    private void ShowDrawer()
    {
        // Already open: keep the current, possibly resized, width instead of resetting it.
        if (drawerPanel.IsVisible) return;
        drawerColumn.Width = new GridLength(_drawerWidth);
        drawerPanel.IsVisible = true;
    }

    private void HideDrawer()
    {
        if (!drawerPanel.IsVisible) return;
        // Only an absolute width of 320 or more is remembered. A drawer dragged to 500 reopens at
        // 500, while one squeezed to 200 (or a star or auto width) leaves the previous width, at
        // least the 420 default, in place.
        if (drawerColumn.Width.IsAbsolute && drawerColumn.Width.Value >= 320) _drawerWidth = drawerColumn.Width.Value;
        drawerColumn.Width = new GridLength(0);
        drawerPanel.IsVisible = false; // Collapse the drawer column and hide the drawer.
        if (grid.SelectedItems?.Count > 0) grid.SelectedItems.Clear(); // Drop the selection the drawer was opened from.
    }

    /// <summary>Swap the "duplicates only" predicate in or out of the grid's filter set, leaving the per-column
    /// user filters untouched.</summary>
    private void ApplyDuplicatesFilter(bool on)
    {
        // Walking backwards keeps RemoveAt from shifting entries not yet checked. Every
        // duplicates-only descriptor is removed before one is added, so turning the filter on
        // twice never stacks two predicates.
        for (var i = grid.FilterDescriptors.Count - 1; i >= 0; i--)
            if (grid.FilterDescriptors[i] is DelegateFilterDescriptor { Filter: DuplicatesOnlyFilter }) grid.FilterDescriptors.RemoveAt(i);
        if (on) grid.FilterDescriptors.Add(new DelegateFilterDescriptor { Filter = new DuplicatesOnlyFilter() });
    }

    private sealed class DuplicatesOnlyFilter : IFilter
    {
        /// <summary>
        /// Anything that is not a RemediationItemRow passes, so this predicate only ever hides plan
        /// rows that are not duplicates.
        /// </summary>
        public bool PassesFilter(object? item) => item is not RemediationItemRow row || row.IsDuplicate;
    }

    /// <summary>Applies a save-target radio pick — the checked file becomes the one the next Save writes to.</summary>
    private void OnSaveTargetChecked(object? sender, CheckedChangedEventArgs e)
    {
        // CheckedChanged also fires for the radio button being unchecked. Only the newly checked
        // one sets the save target.
        if (!e.Value) return;
        if (sender is not RadioButton { BindingContext: PlanFileViewModel pf }) return;
        if (Vm is { } vm) vm.SetSaveTargetCommand.Execute(pf);
    }
}
