using System;
using System.Linq;
using Microsoft.Maui.Controls;
using NorleRia.ViewModels;
using VelriLio.Maui.DragDrop;
using Telerik.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using NorleRia.Tours;
using VelriLio.Maui.DragDrop.Controls;
using VelriLio.Maui.DataGridKit.Controls;

namespace NorleRia.Views;

/// <summary>
/// Files tab: load .nessus scans by drag/drop, browsing or the recent lists, plus the
/// Baseline, POA&amp;M and Remediation reference files. Drag events are forwarded to the
/// drop overlays; dropped scan paths are handed to the ViewModel.
/// </summary>
public partial class FilesPage : ContentPage, IRefreshOnShow
{
    private readonly FilesViewModel _viewModel;

    public FilesPage(FilesViewModel viewModel)
    {
        InitializeComponent();
        // Set before the tour actions are registered, since the drop and recent-file handlers need
        // _viewModel.
        BindingContext = _viewModel = viewModel;

        // Defer building each tab's content until that tab is first selected.
        DeferredTabs.Apply(filesTabs);

        RegisterWalkthroughActions();
    }

    /// <summary>
    /// Registers the named actions the guided tour triggers on this page.
    /// </summary>
    private void RegisterWalkthroughActions()
    {
        TourServices.RegisterAction("files.showTab", async header =>
        {
            // Header text is matched without regard to case; an unknown header changes nothing.
            var tab = filesTabs.Items.FirstOrDefault(i => string.Equals(i.HeaderText, header, StringComparison.OrdinalIgnoreCase));
            if (tab != null)
            {
                filesTabs.SelectedItem = tab;
                // Tag the baseline buttons once the Baseline tab is shown or already built.
                if (baselineHost.Content != null || tab.HeaderText == "Baseline")
                    await TagBaselineButtonsAsync();
            }
        });

        TourServices.RegisterAction("baseline.useSample", async _ =>
        {
            // The tour host is looked up on each call, and every baseline action does nothing when
            // it is not registered.
            var host = TourHost;
            if (host != null)
            {
                await host.UseSampleBaselineAsync();
                await TagBaselineButtonsAsync();
            }
        });
        TourServices.RegisterAction("baseline.reviewHosts", async _ =>
        {
            var host = TourHost;
            if (host != null)
                await host.ReviewScannedHostsAsync();
        });
        TourServices.RegisterAction("baseline.addHosts", _ => TourHost?.AddReviewedHosts());
        TourServices.RegisterAction("baseline.closeReview", _ => TourHost?.CloseHostReview());
    }

    /// <summary>
    /// Waits for the Baseline tab to populate, then keys its "New" and
    /// "Add/Update Hosts from Scans" buttons for the tour's spotlight.
    /// </summary>
    private async System.Threading.Tasks.Task TagBaselineButtonsAsync()
    {
        // Bounded so a tab that never populates cannot hang the tour.
        for (int waited = 0; waited < 3000; waited += 100)
        {
            // The buttons only exist once the lazy host has built its content, so the tree is
            // searched again on each pass rather than once.
            var buttons = baselineHost.GetVisualTreeDescendants().OfType<RadButton>().ToList();
            bool any = false;
            foreach (var button in buttons)
            {
                var key = button.Text switch
                {
                    "New" => "baseline-new",
                    "Add/Update Hosts from Scans" => "baseline-addhosts",
                    _ => null
                };
                if (key != null)
                {
                    TourTarget.SetKey(button, key);
                    any = true;
                }
            }
            // Stops as soon as either button is keyed; if neither appears, the loop gives up after
            // 30 checks at 100 ms apiece, about 3 seconds.
            if (any) return;
            await System.Threading.Tasks.Task.Delay(100);
        }
    }

    private void OnDragOver(object sender, DragEventArgs e) => FileDropOverlay.HandleDragOver(e);
    private void OnDragLeave(object sender, DragEventArgs e) => FileDropOverlay.HandleDragLeave(e);
    private async void OnDrop(object sender, DropEventArgs e) => await FileDropOverlay.HandleDropAsync(e);

    // ------------------------------------------------------------------
    //  Reference files — each drag event is routed to the overlay inside
    //  the Grid that owns the drop gesture recognizer.
    // ------------------------------------------------------------------

    private static DragDropOverlay? OverlayOf(object sender)
        => (sender as Microsoft.Maui.Controls.GestureRecognizer)?.Parent is Grid g
            ? g.Children.OfType<DragDropOverlay>().FirstOrDefault()
            : null;

    private void OnReferenceDragOver(object sender, DragEventArgs e) => OverlayOf(sender)?.HandleDragOver(e);
    private void OnReferenceDragLeave(object sender, DragEventArgs e) => OverlayOf(sender)?.HandleDragLeave(e);
    private async void OnReferenceDrop(object sender, DropEventArgs e)
    {
        // A reference Grid with no overlay among its children ignores the drop.
        if (OverlayOf(sender) is { } overlay)
            await overlay.HandleDropAsync(e);
    }

    /// <summary>
    /// Only the Nessus overlay raises FilesDropped; the reference overlays have no handler for it.
    /// </summary>
    private async void OnFilesDropped(object sender, FilesDroppedEventArgs e)
        => await _viewModel.LoadDroppedFilesAsync(e.FilePaths);

    private void OnRecentSelected(object? sender, System.EventArgs e)
    {
        if (sender is not RadComboBox combo) return;
        var item = combo.SelectedItem;
        if (item is not string path || string.IsNullOrEmpty(path)) return;
        // Clear the selection so the same entry can be picked again; the load
        // runs against the path captured above.
        combo.Dispatcher.Dispatch(() => combo.SelectedItem = null);
        // Deferred behind the clearing dispatch so the load starts after the combo box is reset;
        // the path was captured before the reset.
        combo.Dispatcher.Dispatch(() => _ = _viewModel.LoadRecentAsync(path));
    }

    /// <summary>IRefreshOnShow: re-sync the page with the current ViewModel state.</summary>
    public void OnShown()
    {
        // Returns without doing anything if the BindingContext has been replaced with another
        // type.
        if (BindingContext is NorleRia.ViewModels.FilesViewModel vm)
        {
            vm.RefreshSlots();
            // Reports files that failed to restore at startup, once.
            vm.ReportRestoreFailuresOnceAsync();
        }
    }

    /// <summary>
    /// Tab switch on this page's tab view: re-syncs via OnShown.
    /// </summary>
    private void OnFilesTabChanged(object? sender, System.EventArgs e) => OnShown();

    /// <summary>
    /// Returns null when no platform application is running or the service is not registered.
    /// </summary>
    internal static NorleRia.Tours.NessviewerTourHost? TourHost
        => Microsoft.Maui.IPlatformApplication.Current?.Services.GetService<NorleRia.Tours.NessviewerTourHost>();
}
