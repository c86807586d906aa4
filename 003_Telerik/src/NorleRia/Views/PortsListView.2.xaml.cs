/*
 * Code-behind for a ports list that works a Telerik RadDataGrid named PortsListGrid and a sort
 * drawer against a PortsListViewModel held in BindingContext. Row buttons add entries to the
 * grid's current items source, select an entry and show an edit sidebar, or stamp DateRemoved
 * after a confirmation dialog. Menu handlers close the Shell flyout and push pages through
 * Navigation. Drawer state changes are copied into the view model's DrawerOpen flag.
 */
using Microsoft.Maui.Controls;
using NorleRia.ViewModels;
using NorleRia.Models;
using System.Linq;
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;

public partial class PortsListView : ContentView
{
    public PortsListView()
    {
        // A XAML load failure is written to debug output with the full exception and then
        // rethrown, so construction still fails.
        try
        {
            InitializeComponent();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[PortsListView] CTOR ERROR: {ex}");
            throw;
        }
    }

    private void Plus_Clicked(object sender, EventArgs e)
    {
        var grid = (this.FindByName("PortsListGrid") as RadDataGrid)!;
        if (grid == null) return;

        // Get current working version of the items source
        var workingList = grid.ItemsSource as System.Collections.IList;

        // Fallback: if ItemsSource hasn't been materialized yet, use Entries
        if (workingList is null)
        {
            // The fallback list is assigned to the grid so later clicks find it through
            // ItemsSource and add to the same Entries collection.
            var ctx = BindingContext as PortsListViewModel;
            workingList = ctx?.Entries;

            // Apply the filtered/sorted/working list to the grid
            grid.ItemsSource = workingList as System.Collections.IEnumerable;
        }

        // Add a new row to the correct list
        if (workingList is IList<PortsListEntry> entryList)
        {
            var newEntry = new PortsListEntry();
            newEntry.DateAdded = DateTime.UtcNow;
            entryList.Add(newEntry);

        }

        // Select the new row
        if (workingList.Count > 0)
        {
            // ^1 takes the last item, which is the new entry when the add above ran.
            grid.SelectedItem = workingList[^1];
        }
    }

    private async void ImportButton_Clicked(object sender, EventArgs e)
    {
        var page = (this.Parent as Page)!;
        var nav = page?.Navigation;
        if (nav == null) return;

        // Navigation comes from the parent Page; when the parent isn't a Page, nothing is pushed.
        await nav.PushAsync(new ImportPortsListPage());
    }

    private void InfoContextMenu_Click(object? sender, EventArgs e)
    {
        // The view's BindingContext is handed to the new page, and the flyout is closed first.
        var page = new Info(BindingContext);
        if (Shell.Current is not null)
            Shell.Current.FlyoutIsPresented = false;
        Navigation.PushAsync(page);
    }

    private void ExportContextMenu_Click(object? sender, EventArgs e)
    {
        var page = new ExportMenu(BindingContext);
        if (Shell.Current is not null)
            Shell.Current.FlyoutIsPresented = false;
        Navigation.PushAsync(page);
    }

    private void SortDrawer_StateChanged(object sender, Telerik.Maui.StateChangedEventArgs e)
    {
        // Only the Open and Closed states update DrawerOpen; any other state leaves the flag as it
        // was.
        if (e.NewState == Telerik.Maui.Controls.RightDrawer.RightDrawerState.Open)
        {
            if (BindingContext is PortsListViewModel vm)
                vm.DrawerOpen = true;
        }
        else if (e.NewState == Telerik.Maui.Controls.RightDrawer.RightDrawerState.Closed)
        {
            if (BindingContext is PortsListViewModel vm)
                vm.DrawerOpen = false;
        }
    }

    private void EditNote_Clicked(object? sender, EventArgs e)
    {
        if (sender is not ImageButton btn || btn.BindingContext is not PortsListEntry entry)
            return;

        var grid = PortsListGrid;
        if (grid.ItemsSource is not System.Collections.IEnumerable src)
            return;

        // The source is copied to a list so IndexOf can confirm the entry is shown in the grid; an
        // entry that isn't found is ignored.
        var list = src.Cast<object>().ToList();
        var idx = list.IndexOf(entry);
        if (idx < 0) return;

        grid.SelectedItem = entry;

        // The sidebar is looked up by name through the grid; if it isn't found, only the selection
        // changes.
        if (grid.FindByName("EditSidebar") is View view)
            view.IsVisible = true;
    }

    private async void RemoveRow_Clicked(object sender, EventArgs e)
    {
        if (BindingContext is not PortsListViewModel vm)
            return;

        if (sender is not ImageButton btn || btn.BindingContext is not PortsListEntry entry)
            return;

        bool answer = await Application.Current.MainPage.DisplayAlert(
            "Remove Service Entry",
            "Are you sure you want to remove this entry? The entry will no longer show in the active file. It will be located in the 'Inactive Services' library for tracking purposes.",
            "Yes",
            "No");

        if (!answer) return;

        // The entry stays in its collection; only its DateRemoved is set to the current UTC time,
        // then the view model's button labels are refreshed.
        entry.DateRemoved = DateTime.UtcNow;

        vm.CollectionControlHandler.UpdateButtonLabels();
    }
}
