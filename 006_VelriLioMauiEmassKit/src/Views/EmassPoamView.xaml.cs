/*
 * Shows PoamItem entries in a grid with a detail drawer, keeping the grid's selection, the view
 * model's SelectedItem and the drawer's visibility in step. Selecting a row or calling ShowItem
 * opens the drawer, and CloseDrawer hides it and clears both selections.
 */
using CommunityToolkit.Mvvm.Messaging;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class EmassPoamView : ContentView
{
    public EmassPoamView()
    {
        InitializeComponent();
        BindingContext = EmassKitServices.GetService<EmassPoamViewModel>();
    }

    private EmassPoamViewModel? Vm => BindingContext as EmassPoamViewModel;

    /// <summary>
    /// Selects <paramref name="item"/> and opens its drawer; <paramref name="section"/> names a drawer
    /// tab ("Milestones") or a grid column whose field is focused.
    /// </summary>
    public void ShowItem(PoamItem item, string? section)
    {
        if (Vm is not { } vm) return;
        vm.SelectedItem = item;
        itemsGrid.SelectedItem = item;
        vm.PopulateDrawer(item);
        drawer.IsVisible = true;
        if (string.IsNullOrWhiteSpace(section)) return;
        // The header match is a case-insensitive substring, so "mile" finds "Milestones"; failing
        // that, the view model may return a tab index, and with neither the current tab stays.
        var tab = drawerTabs.Items.FirstOrDefault(t => t.HeaderText?.Contains(section, StringComparison.OrdinalIgnoreCase) == true);
        if (tab == null && vm.FocusDrawerColumn(section) is int index)
            tab = drawerTabs.Items[index];
        if (tab != null)
            drawerTabs.SelectedItem = tab;
    }

    public void CloseDrawer()
    {
        drawer.IsVisible = false;
        if (Vm is { } vm) vm.SelectedItem = null;
        itemsGrid.SelectedItem = null;
    }

    private void OnItemSelected(object? sender, EventArgs e)
    {
        // The reference check stops re-entry when ShowItem itself sets the grid selection, since
        // vm.SelectedItem already holds that item by then.
        if (itemsGrid.SelectedItem is PoamItem item && !ReferenceEquals(item, Vm?.SelectedItem))
            ShowItem(item, null);
    }

    private void OnCloseDrawer(object? sender, EventArgs e) => CloseDrawer();
}
