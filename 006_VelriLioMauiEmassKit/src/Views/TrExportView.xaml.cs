/*
 * Hosts a test-results grid with a details drawer. On each load it binds a resolved view model,
 * subscribes once and initializes it, and re-raises its create requests. Selecting a row fills and
 * opens the drawer while the toolbar's row-click toggle is on, and the drawer's width is kept
 * between openings.
 */
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.EmassKit.Views;

public partial class TrExportView : ContentView
{
    /// <summary>
    /// The view model currently subscribed to, compared by reference on every load.
    /// </summary>
    private TrExportViewModel _vm;

    public event EventHandler CreateTestResultsRequested;

    /// <summary>
    /// Width that ShowDrawer restores; HideDrawer updates it.
    /// </summary>
    private double _drawerWidth = 420;

    public TrExportView()
    {
        EmassKitTheme.EnsureDefaults();
        InitializeComponent();
        Loaded += OnViewLoaded;

        // Switching off row-click details should close the drawer if it was open.
        trToolbar.DetailsOnRowClickChanged += (_, on) =>
        {
            if (!on)
                HideDrawer();
        };
    }

    private async void OnViewLoaded(object sender, EventArgs e)
    {
        if (BindingContext is not TrExportViewModel)
            BindingContext = EmassKitServices.GetService<TrExportViewModel>();

        if (BindingContext is not TrExportViewModel vm)
        {
            await KitAlerts.ShowAsync(
                "EmassKit is not initialized",
                "The TR Export view model could not be resolved. Ensure builder.UseStigEmassKit(...) is called in MauiProgram.CreateMauiApp().");
            return;
        }

        // Loaded can fire more than once, so a handler is attached and InitializeAsync runs only
        // when a different view model arrives.
        if (!ReferenceEquals(vm, _vm))
        {
            if (_vm != null)
                _vm.CreateTestResultsRequested -= OnCreateRequested;

            _vm = vm;
            _vm.CreateTestResultsRequested += OnCreateRequested;
            await vm.InitializeAsync();
        }
    }

    /// <summary>
    /// Re-raises the event with this view, not the view model, as sender.
    /// </summary>
    private void OnCreateRequested(object sender, EventArgs e)
        => CreateTestResultsRequested?.Invoke(this, e);

    // ── Details drawer ───────────────────────────────────────────────────────

    private void OnGridSelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
    {
        if (_vm == null)
            return;

        if (!trToolbar.DetailsOnRowClick)
            // The toolbar toggle is off; ignore selection-driven drawer.
            return;

        // Only the first selected TestResultItem feeds the drawer.
        var selected = trGrid.SelectedItems?
            .OfType<TestResultItem>()
            .FirstOrDefault();

        if (selected == null)
            return;

        _vm.SelectedItem = selected;
        _vm.PopulateDrawer(selected);
        ShowDrawer();
    }

    private void OnCloseDrawerClicked(object sender, EventArgs e)
        => HideDrawer();

    private void ShowDrawer()
    {
        // Returning early keeps an open drawer's current width.
        if (drawerPanel.IsVisible)
            return;

        drawerColumn.Width = new GridLength(_drawerWidth);
        drawerPanel.IsVisible = true;
    }

    private void HideDrawer()
    {
        // Only absolute widths of 300 or more are saved; a 250-wide drawer reopens at the last
        // saved width, such as 420.
        if (drawerColumn.Width.IsAbsolute && drawerColumn.Width.Value >= 300)
            _drawerWidth = drawerColumn.Width.Value;

        drawerColumn.Width = new GridLength(0);
        drawerPanel.IsVisible = false;
        // OnGridSelectionChanged returns early when nothing is selected.
        if (trGrid.SelectedItems.Count > 0)
            trGrid.SelectedItems.Clear();
    }
}
