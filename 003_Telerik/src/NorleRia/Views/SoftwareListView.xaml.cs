/*
 * Builds the software list screen entirely in code: a file bar, an action bar, a multi-select list
 * of entries, and a right-hand drawer for editing one entry, all stacked in a root grid with a
 * dimming overlay and a bulk update panel on top. Every control binds by property name to the
 * view's BindingContext, using SoftwareListViewModel's member names, so nothing shows data until a
 * context is assigned or inherited from a parent. Control flows back to the view model through
 * bound commands and through the selection handler, which calls OpenItem with the newly picked
 * entry. The drawer fields bind through SelectedEntry, so they follow whichever entry the view
 * model marks as selected.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using NorleRia.Models;
using NorleRia.ViewModels;

namespace NorleRia.Views
{
    public partial class SoftwareListView : ContentView
    {
        public SoftwareListView()
        {
            // The layout is built in code; there is no markup to load.
            Content = CreateLayout();
        }

        /// <summary>
        /// Creates each control, wires its bindings, then assembles the main grid and the overlay
        /// layers; the result becomes the view's Content.
        /// </summary>
        private View CreateLayout()
        {
            var newListButton = new Button { Text = "New List" };
            newListButton.SetBinding(Button.CommandProperty, nameof(SoftwareListViewModel.NewListCommand));
            // FileControlsEnabled gates New List, Load, the recent files picker and Use baseline
            // together, but not the Load on startup checkbox, which stays editable while the file
            // controls are disabled.
            newListButton.SetBinding(IsEnabledProperty, nameof(SoftwareListViewModel.FileControlsEnabled));

            var loadButton = new Button { Text = "Load" };
            loadButton.SetBinding(Button.CommandProperty, nameof(SoftwareListViewModel.LoadCommand));
            loadButton.SetBinding(IsEnabledProperty, nameof(SoftwareListViewModel.FileControlsEnabled));

            var recentFilesPicker = new Picker { Title = "Recent files" };
            recentFilesPicker.SetBinding(IsEnabledProperty, nameof(SoftwareListViewModel.FileControlsEnabled));
            recentFilesPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SoftwareListViewModel.RecentFiles));
            // Picker.SelectedItem binds two-way by default, so picking a recent file writes
            // SelectedRecentFile back to the view model, and the view model can also set the shown
            // choice.
            recentFilesPicker.SetBinding(Picker.SelectedItemProperty, nameof(SoftwareListViewModel.SelectedRecentFile));

            var loadOnStartupCheckBox = new CheckBox();
            loadOnStartupCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(SoftwareListViewModel.LoadOnStartup));

            var useBaselineCheckBox = new CheckBox();
            useBaselineCheckBox.SetBinding(IsEnabledProperty, nameof(SoftwareListViewModel.FileControlsEnabled));
            useBaselineCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(SoftwareListViewModel.UseBaseline));

            var addBlankRowButton = new Button { Text = "Add Row" };
            addBlankRowButton.SetBinding(Button.CommandProperty, nameof(SoftwareListViewModel.AddBlankRowCommand));

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(SoftwareListViewModel.IsBusy));
            // Binding visibility as well as IsRunning makes the indicator take no room in the
            // action bar unless IsBusy is true.
            busyIndicator.SetBinding(IsVisibleProperty, nameof(SoftwareListViewModel.IsBusy));

            var statusLabel = new Label { VerticalOptions = LayoutOptions.Center, FontSize = 12 };
            statusLabel.SetBinding(Label.TextProperty, nameof(SoftwareListViewModel.Status));

            var addFlagLabel = new Label();
            addFlagLabel.SetBinding(Label.TextProperty, nameof(SoftwareListViewModel.AddFlagText));
            // Each flag label appears only while its visibility property is true, so the action
            // bar shows at most the flags that currently apply.
            addFlagLabel.SetBinding(IsVisibleProperty, nameof(SoftwareListViewModel.AddFlagVisible));

            // Tapping a flag reviews the scanned software it counts.
            var addFlagTap = new TapGestureRecognizer { CommandParameter = false };
            // AddItemsCommand receives the boolean false from this tap; the remove flag's tap
            // below sets no parameter, so RemoveItemsCommand receives null.
            addFlagTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SoftwareListViewModel.AddItemsCommand));
            addFlagLabel.GestureRecognizers.Add(addFlagTap);

            var removeFlagLabel = new Label();
            removeFlagLabel.SetBinding(Label.TextProperty, nameof(SoftwareListViewModel.RemoveFlagText));
            removeFlagLabel.SetBinding(IsVisibleProperty, nameof(SoftwareListViewModel.RemoveFlagVisible));
            var removeFlagTap = new TapGestureRecognizer();
            removeFlagTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SoftwareListViewModel.RemoveItemsCommand));
            removeFlagLabel.GestureRecognizers.Add(removeFlagTap);

            var bulkUpdateButton = new Button { Text = "Bulk Update" };
            bulkUpdateButton.SetBinding(Button.CommandProperty, nameof(SoftwareListViewModel.OpenBulkUpdateCommand));

            var removeCheckedButton = new Button { Text = "Remove Checked" };
            removeCheckedButton.SetBinding(Button.CommandProperty, nameof(SoftwareListViewModel.RemoveCheckedCommand));

            var entriesView = new CollectionView { SelectionMode = SelectionMode.Multiple };
            entriesView.SetBinding(ItemsView.ItemsSourceProperty, nameof(SoftwareListViewModel.Entries));
            // With multiple selection, the view model's SelectedEntries collection holds every
            // checked row, apart from the single entry shown in the drawer.
            entriesView.SetBinding(SelectableItemsView.SelectedItemsProperty, nameof(SoftwareListViewModel.SelectedEntries));
            // Each row reads the entry's software, version and vendor.
            entriesView.ItemTemplate = new DataTemplate(() =>
            {
                var software = new Label { FontAttributes = FontAttributes.Bold };
                software.SetBinding(Label.TextProperty, nameof(SoftwareListEntry.Software));
                var version = new Label();
                version.SetBinding(Label.TextProperty, nameof(SoftwareListEntry.Version));
                var vendor = new Label();
                vendor.SetBinding(Label.TextProperty, nameof(SoftwareListEntry.SoftwareVendor));
                // Only three fields are shown per row; the other entry fields are edited in the
                // drawer.
                return new HorizontalStackLayout { Spacing = 12, Padding = 4, Children = { software, version, vendor } };
            });
            // Picking an entry opens it in the drawer.
            entriesView.SelectionChanged += async (_, e) =>
            {
                // Except keeps only the items added by this change, so a tap that deselects opens
                // nothing. For example, previous {A} and current {A, B} opens B, while previous
                // {A, B} and current {A} yields no new item and skips OpenItem. When several items
                // arrive at once, only the first is opened.
                if (BindingContext is SoftwareListViewModel vm && e.CurrentSelection.Except(e.PreviousSelection).FirstOrDefault() is SoftwareListEntry entry)
                    await vm.OpenItem(entry);
            };

            // The semi-transparent black box dims everything added to the root before it while the
            // drawer is open.
            var drawerOverlay = new BoxView { Opacity = 0.3, Color = Colors.Black };
            drawerOverlay.SetBinding(IsVisibleProperty, nameof(SoftwareListViewModel.DrawerOpen));

            var closeDrawerButton = new Button { Text = "Close" };
            closeDrawerButton.SetBinding(Button.CommandProperty, nameof(SoftwareListViewModel.CloseDrawerCommand));

            var softwareEntry = new Entry { Placeholder = "Software" };
            // Dotted paths resolve through SelectedEntry, so the drawer rebinds when the view
            // model raises a change for SelectedEntry; Entry.Text is two-way, so typing edits the
            // entry object directly.
            softwareEntry.SetBinding(Entry.TextProperty, "SelectedEntry.Software");
            // The software name can be edited only while the selected entry reports KeyEditable as
            // true.
            softwareEntry.SetBinding(IsEnabledProperty, "SelectedEntry.KeyEditable");

            var displayNameEntry = new Entry { Placeholder = "Display name" };
            displayNameEntry.SetBinding(Entry.TextProperty, "SelectedEntry.DisplayName");

            var versionEntry = new Entry { Placeholder = "Version" };
            versionEntry.SetBinding(Entry.TextProperty, "SelectedEntry.Version");

            var onSoftwareListCheckBox = new CheckBox();
            onSoftwareListCheckBox.SetBinding(CheckBox.IsCheckedProperty, "SelectedEntry.OnSoftwareList");

            var softwareTypePicker = new Picker { Title = "Software type" };
            softwareTypePicker.SetBinding(Picker.ItemsSourceProperty, nameof(SoftwareListViewModel.SoftwareTypeOptions));
            // The option list comes from the view model, while the chosen value is read from and
            // written to the selected entry; a value missing from the list shows no selection.
            softwareTypePicker.SetBinding(Picker.SelectedItemProperty, "SelectedEntry.SoftwareType");

            var softwareVendorPicker = new Picker { Title = "Software vendor" };
            softwareVendorPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SoftwareListViewModel.SoftwareVendorOptions));
            softwareVendorPicker.SetBinding(Picker.SelectedItemProperty, "SelectedEntry.SoftwareVendor");

            var approvalStatusPicker = new Picker { Title = "Approval status" };
            approvalStatusPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SoftwareListViewModel.ApprovalStatusOptions));
            approvalStatusPicker.SetBinding(Picker.SelectedItemProperty, "SelectedEntry.ApprovalStatus");

            // A fixed width of 360 with End alignment pins the drawer to the right edge at full
            // height, leaving the dimmed list visible to its left.
            var drawerPanel = new ScrollView
            {
                WidthRequest = 360,
                HorizontalOptions = LayoutOptions.End,
                Content = new VerticalStackLayout
                {
                    Spacing = 8,
                    Padding = 12,
                    Children =
                    {
                        closeDrawerButton,
                        new Label { Text = "Software" },
                        softwareEntry,
                        new Label { Text = "Display Name" },
                        displayNameEntry,
                        new Label { Text = "Version" },
                        versionEntry,
                        new HorizontalStackLayout { Children = { onSoftwareListCheckBox, new Label { Text = "On Software List", VerticalOptions = LayoutOptions.Center } } },
                        new Label { Text = "Software Type" },
                        softwareTypePicker,
                        new Label { Text = "Software Vendor" },
                        softwareVendorPicker,
                        new Label { Text = "Approval Status" },
                        approvalStatusPicker,
                        BuildSelectedEntryDetails()
                    }
                }
            };
            // The panel and the overlay share DrawerOpen, so they always appear and disappear
            // together.
            drawerPanel.SetBinding(IsVisibleProperty, nameof(SoftwareListViewModel.DrawerOpen));

            var fileBar = new HorizontalStackLayout
            {
                Spacing = 8,
                Children =
                {
                    newListButton,
                    loadButton,
                    recentFilesPicker,
                    loadOnStartupCheckBox,
                    new Label { Text = "Load on startup", VerticalOptions = LayoutOptions.Center },
                    useBaselineCheckBox,
                    new Label { Text = "Use baseline", VerticalOptions = LayoutOptions.Center }
                }
            };

            var actionBar = new HorizontalStackLayout
            {
                Spacing = 8,
                Children =
                {
                    addBlankRowButton,
                    busyIndicator,
                    statusLabel,
                    addFlagLabel,
                    removeFlagLabel,
                    bulkUpdateButton,
                    removeCheckedButton
                }
            };

            // Two auto-sized rows hold the bars, and the star row gives the list all remaining
            // height, so the list scrolls within it instead of pushing the layout.
            var mainGrid = new Grid
            {
                Padding = 8,
                RowSpacing = 8,
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star)
                }
            };
            mainGrid.Add(fileBar, 0, 0);
            mainGrid.Add(actionBar, 0, 1);
            mainGrid.Add(entriesView, 0, 2);

            // The root grid has no row or column definitions, so each child fills the whole area,
            // and children added later draw above earlier ones: main content, then overlay, then
            // drawer, then the bulk update panel on top.
            var root = new Grid();
            root.Add(mainGrid);
            root.Add(drawerOverlay);
            root.Add(drawerPanel);
            // Adding the bulk update panel last places it above the drawer and the overlay
            // whenever it is shown.
            root.Add(BuildBulkUpdatePanel());
            return root;
        }
    }
}
