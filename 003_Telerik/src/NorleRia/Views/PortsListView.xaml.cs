/*
 * Builds the ports-list screen in code: file, scan and change-flag controls, a data grid with
 * toolbar, an edit drawer beside it, and a bulk-update dialog overlay spanning all rows. Controls
 * bind by path to whatever BindingContext holds. Grid selection changes refresh
 * selection-dependent commands and may ask the view model to open the first selected entry, with
 * _opening keeping such opens from overlapping.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using NorleRia.Models;
using NorleRia.ViewModels;
using VelriLio.Maui.Baseline.Views;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.DataGridKit.Banding;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Maui.DataGridKit.Selection;
using VelriLio.Maui.DataGridKit.Toolbar;
using VelriLio.Maui.DataGridKit.ToolTips;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace NorleRia.Views;

public partial class PortsListView : ContentView
{
    /// <summary>True while <see cref="OpenItem"/> is opening the selected entry, so an
    /// incidental grid selection change can't fire a second (concurrent) open.</summary>
    private bool _opening;

    private DataGridToolbar listToolbar;
    private ColumnDefinition drawerColumn;
    private RadDataGrid listGrid;

    public PortsListView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// MemberNotNull lets nullable analysis treat the three fields as set once this returns, so the
    /// constructor needs no other assignment.
    /// </summary>
    [MemberNotNull(nameof(listToolbar), nameof(drawerColumn), nameof(listGrid))]
    private void InitializeComponent()
    {
        var appResources = Application.Current!.Resources;

        static Setter DynamicSetter(BindableProperty property, string key) =>
            new Setter { Property = property, Value = new Microsoft.Maui.Controls.Internals.DynamicResource(key) };

        Label FieldCaption(string text)
        {
            var caption = new Label { Text = text, FontSize = 11, FontAttributes = FontAttributes.Bold };
            caption.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
            return caption;
        }

        RadEntry FieldEntry(string path)
        {
            var entry = new RadEntry();
            entry.SetBinding(RadEntry.TextProperty, new Binding(path, BindingMode.TwoWay));
            return entry;
        }

        Label FieldValue(string path, string? stringFormat = null)
        {
            var value = new Label { FontSize = 13 };
            value.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
            return value;
        }

        // Toolbar button style for destructive actions
        var dangerButtonStyle = new Style(typeof(ButtonToolbarItemView));
        dangerButtonStyle.Setters.Add(new Setter { Property = LabelToolbarItemView.DisplayOptionsProperty, Value = ToolbarItemDisplayOptions.Text });
        dangerButtonStyle.Setters.Add(DynamicSetter(RadBorderContentView.BackgroundColorProperty, "RadErrorSubtleColor"));
        dangerButtonStyle.Setters.Add(DynamicSetter(LabelToolbarItemView.TextColorProperty, "RadErrorOnSubtleColor"));
        dangerButtonStyle.Setters.Add(DynamicSetter(RadBorderContentView.BorderBrushProperty, "RadErrorColor"));
        dangerButtonStyle.Setters.Add(new Setter { Property = RadBorderContentView.BorderThicknessProperty, Value = new Thickness(1) });
        dangerButtonStyle.Setters.Add(new Setter { Property = RadBorderContentView.CornerRadiusProperty, Value = new Thickness(4) });
        dangerButtonStyle.Setters.Add(new Setter
        {
            Property = RadBorderContentView.ContentPaddingProperty,
            Value = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? new Thickness(14, 8) : new Thickness(16, 10),
        });
        Resources.Add("ListDangerButtonStyle", dangerButtonStyle);

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
            },
            Padding = new Thickness(12),
            RowSpacing = 8,
        };

        // Header: file controls, scan actions, change flags
        var header = new VerticalStackLayout { Spacing = 6 };
        Grid.SetRow(header, 0);

        var fileBar = new FlexLayout
        {
            Wrap = FlexWrap.Wrap,
            AlignItems = FlexAlignItems.Start,
            Direction = FlexDirection.Row,
        };

        var newButton = new RadButton { Text = "New", Padding = new Thickness(12, 4), Margin = new Thickness(0, 0, 8, 4) };
        newButton.SetBinding(Button.CommandProperty, "NewListCommand");
        newButton.SetBinding(VisualElement.IsEnabledProperty, "FileControlsEnabled");
        ToolTipProperties.SetText(newButton, "Create a new ports list (choose where to save it; edits auto-save)");
        fileBar.Children.Add(newButton);

        var loadButton = new RadButton { Text = "Load…", Padding = new Thickness(12, 4), Margin = new Thickness(0, 0, 8, 4) };
        loadButton.SetBinding(Button.CommandProperty, "LoadCommand");
        loadButton.SetBinding(VisualElement.IsEnabledProperty, "FileControlsEnabled");
        fileBar.Children.Add(loadButton);

        var recentPicker = new Picker { WidthRequest = 340, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 8, 4) };
        recentPicker.SetBinding(VisualElement.IsEnabledProperty, "FileControlsEnabled");
        recentPicker.SetBinding(Picker.ItemsSourceProperty, "RecentFiles");
        recentPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedRecentFile", BindingMode.TwoWay));
        fileBar.Children.Add(recentPicker);

        fileBar.Children.Add(new Label
        {
            Text = "Auto-load on startup",
            VerticalOptions = LayoutOptions.Center,
            FontSize = 12,
            Margin = new Thickness(6, 0, 6, 4),
        });

        var loadOnStartupSwitch = new Switch { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 4) };
        loadOnStartupSwitch.SetBinding(Switch.IsToggledProperty, "LoadOnStartup");
        loadOnStartupSwitch.SetBinding(VisualElement.IsEnabledProperty, "FileControlsEnabled");
        fileBar.Children.Add(loadOnStartupSwitch);

        const string useBaselineTip = "Source this list from the baseline open in Files > Baseline — edits here save into the baseline. Off = the JSON file above.";

        var useBaselineLabel = new Label
        {
            Text = "Use Baseline",
            VerticalOptions = LayoutOptions.Center,
            FontSize = 12,
            Margin = new Thickness(16, 0, 6, 4),
        };
        ToolTipProperties.SetText(useBaselineLabel, useBaselineTip);
        fileBar.Children.Add(useBaselineLabel);

        var useBaselineSwitch = new Switch { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 4) };
        useBaselineSwitch.SetBinding(Switch.IsToggledProperty, new Binding("UseBaseline", BindingMode.TwoWay));
        ToolTipProperties.SetText(useBaselineSwitch, useBaselineTip);
        fileBar.Children.Add(useBaselineSwitch);

        header.Children.Add(fileBar);

        var scanBar = new HorizontalStackLayout { Spacing = 8 };

        var addFromScanButton = new RadButton { Text = "Add from Scan", Padding = new Thickness(12, 4) };
        addFromScanButton.Clicked += OnAddItemsClicked;
        ToolTipProperties.SetText(addFromScanButton, "Review and add ports found in the loaded scans that aren't on the list");
        scanBar.Children.Add(addFromScanButton);

        var removeFromScanButton = new RadButton { Text = "Remove from Scan", Padding = new Thickness(12, 4) };
        removeFromScanButton.Clicked += OnRemoveItemsClicked;
        ToolTipProperties.SetText(removeFromScanButton, "Review and mark scan-identified ports removed when they're no longer in the loaded scans (manual entries are never flagged)");
        scanBar.Children.Add(removeFromScanButton);

        var addRowButton = new RadButton { Text = "Add Row", Padding = new Thickness(12, 4) };
        addRowButton.SetBinding(Button.CommandProperty, "AddBlankRowCommand");
        ToolTipProperties.SetText(addRowButton, "Add a blank port entry to edit");
        scanBar.Children.Add(addRowButton);

        var busyIndicator = new ActivityIndicator { VerticalOptions = LayoutOptions.Center };
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
        scanBar.Children.Add(busyIndicator);

        var statusLabel = new Label { VerticalOptions = LayoutOptions.Center, FontSize = 12 };
        statusLabel.SetBinding(Label.TextProperty, "Status");
        statusLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        scanBar.Children.Add(statusLabel);

        header.Children.Add(scanBar);

        var flagBar = new HorizontalStackLayout { Spacing = 8 };

        var addFlagButton = new RadButton { Padding = new Thickness(12, 5) };
        addFlagButton.SetBinding(Button.TextProperty, "AddFlagText");
        addFlagButton.SetBinding(VisualElement.IsVisibleProperty, "AddFlagVisible");
        addFlagButton.Clicked += OnAddItemsClicked;
        addFlagButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadWarningColor");
        addFlagButton.SetDynamicResource(Button.TextColorProperty, "RadOnWarningColor");
        flagBar.Children.Add(addFlagButton);

        var removeFlagButton = new RadButton { Padding = new Thickness(12, 5) };
        removeFlagButton.SetBinding(Button.TextProperty, "RemoveFlagText");
        removeFlagButton.SetBinding(VisualElement.IsVisibleProperty, "RemoveFlagVisible");
        removeFlagButton.Clicked += OnRemoveItemsClicked;
        removeFlagButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadWarningColor");
        removeFlagButton.SetDynamicResource(Button.TextColorProperty, "RadOnWarningColor");
        flagBar.Children.Add(removeFlagButton);

        header.Children.Add(flagBar);
        root.Children.Add(header);

        // Grid
        listGrid = new RadDataGrid
        {
            AutoGenerateColumns = false,
            UserEditMode = DataGridUserEditMode.None,
            SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.Row,
        };
        Grid.SetColumn(listGrid, 0);
        listGrid.SetBinding(RadDataGrid.ItemsSourceProperty, "Entries");
        listGrid.SelectionChanged += OnGridSelectionChanged;
        listGrid.Style = (Style)appResources["NessusDataGridStyle"];
        listGrid.SetValue(GridPersistence.KeyProperty, "PortsListGrid");
        listGrid.SetValue(GridRowSelection.IsEnabledProperty, true);
        listGrid.SetBinding(GridRowSelection.SelectedItemsProperty, "SelectedEntries");
        listGrid.SetValue(GridColumnBands.AlternateRowsFromThemeProperty, true);
        listGrid.SetValue(GridCellToolTips.ColumnsProperty, "Listeners, Hostnames, Host IPs, Ports");
        listGrid.Resources.Add(new Style(typeof(RadEntry)) { BasedOn = (Style)appResources["DataGridSearchEntryStyle"] });
        listGrid.SearchSettings = new DataGridSearchSettings
        {
            SearchPanelVisibilityMode = DataGridSearchPanelVisibilityMode.AlwaysVisible,
            SearchTrigger = DataGridSearchTrigger.TextChanged,
            TextMatchMode = DataGridSearchTextMatchMode.Contains,
            ApplyFilter = false,
        };

        listGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Application", HeaderText = "Application", Width = 220 });
        listGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Protocol", HeaderText = "Protocol", Width = 110 });
        listGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Service", HeaderText = "Service", Width = 160 });
        listGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Ports", HeaderText = "Ports", Width = 140 });
        listGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Comments", HeaderText = "Comments", Width = 300 });
        listGrid.Columns.Add(new DataGridTemplateColumn
        {
            HeaderText = "From Scan",
            Width = 90,
            CellContentTemplate = new DataTemplate(() =>
            {
                var cell = new Label { VerticalOptions = LayoutOptions.Center };
                cell.SetBinding(Label.TextProperty, "IdentifiedByScan");
                return cell;
            }),
        });
        listGrid.Columns.Add(new DataGridDateColumn { PropertyName = "DateAdded", HeaderText = "Date Added", Width = 120, CellContentFormat = "{0:d}" });
        listGrid.Columns.Add(new DataGridDateColumn { PropertyName = "DateRemoved", HeaderText = "Date Removed", Width = 130, CellContentFormat = "{0:d}" });

        // Toolbar above the grid
        var updateItem = new ButtonToolbarItem { Text = "Update" };
        updateItem.SetBinding(ButtonToolbarItem.CommandProperty, "OpenBulkUpdateCommand");

        var removeItem = new ButtonToolbarItem { Text = "Remove" };
        removeItem.SetValue(Telerik.Maui.Controls.ToolbarItem.StyleProperty, dangerButtonStyle);
        removeItem.SetBinding(ButtonToolbarItem.CommandProperty, "RemoveCheckedCommand");

        var actionGroup = new GroupToolbarItem();
        actionGroup.Items.Add(updateItem);
        actionGroup.Items.Add(removeItem);

        listToolbar = new DataGridToolbar();
        Grid.SetRow(listToolbar, 1);
        listToolbar.SetValue(DataGridToolbar.AssociatedDataGridProperty, listGrid);
        listToolbar.SetValue(DataGridToolbar.ShowDetailsOnClickOptionProperty, true);
        listToolbar.SetValue(DataGridToolbar.ExcelFileNameProperty, "ports-list.xlsx");
        listToolbar.SetValue(DataGridToolbar.CsvFileNameProperty, "ports-list.csv");
        listToolbar.SetValue(DataGridToolbar.ActionItemProperty, actionGroup);
        root.Children.Add(listToolbar);

        // Body: grid, splitter, edit drawer
        drawerColumn = new ColumnDefinition(new GridLength(0));
        var body = new Grid();
        Grid.SetRow(body, 2);
        body.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        body.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        body.ColumnDefinitions.Add(drawerColumn);

        body.Children.Add(listGrid);

        var splitter = new RadGridSplitter { VerticalOptions = LayoutOptions.Fill };
        Grid.SetColumn(splitter, 1);
        splitter.SetBinding(VisualElement.IsVisibleProperty, "DrawerOpen");
        body.Children.Add(splitter);

        var drawer = new Border
        {
            MinimumWidthRequest = 300,
            Padding = new Thickness(0),
            StrokeThickness = 1,
        };
        Grid.SetColumn(drawer, 2);
        drawer.SetBinding(VisualElement.IsVisibleProperty, "DrawerOpen");
        drawer.SetDynamicResource(Border.StrokeProperty, "RadBorderColor");
        drawer.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceLowColor");

        var drawerStack = new VerticalStackLayout { Padding = new Thickness(12), Spacing = 12 };

        var drawerHeader = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
            },
        };

        var drawerTitle = new Label
        {
            Text = "Edit Port Entry",
            FontAttributes = FontAttributes.Bold,
            FontSize = 15,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetColumn(drawerTitle, 0);
        drawerHeader.Children.Add(drawerTitle);

        var closeButton = new RadButton
        {
            Text = "✕",
            BackgroundColor = Colors.Transparent,
            FontSize = 16,
            WidthRequest = 32,
            HeightRequest = 32,
            Padding = new Thickness(0),
        };
        Grid.SetColumn(closeButton, 1);
        closeButton.SetBinding(Button.CommandProperty, "CloseDrawerCommand");
        closeButton.SetDynamicResource(Button.TextColorProperty, "RadOnSurfaceColor");
        ToolTipProperties.SetText(closeButton, "Close");
        drawerHeader.Children.Add(closeButton);

        drawerStack.Children.Add(drawerHeader);

        var applicationHint = new Label { Text = "The owning application/process. Leave blank to fill in later.", FontSize = 10 };
        applicationHint.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Application"), FieldEntry("SelectedEntry.Application"), applicationHint },
        });

        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Protocol"), FieldEntry("SelectedEntry.Protocol") },
        });

        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Service"), FieldEntry("SelectedEntry.Service") },
        });

        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Ports"), FieldEntry("SelectedEntry.Ports") },
        });

        var commentsEditor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges, MinimumHeightRequest = 80 };
        commentsEditor.SetBinding(Editor.TextProperty, new Binding("SelectedEntry.Comments", BindingMode.TwoWay));
        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Comments"), commentsEditor },
        });

        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Identified by scan"), FieldValue("SelectedEntry.IdentifiedByScan") },
        });

        var hostsValue = FieldValue("SelectedEntry.HostnamesDisplay");
        hostsValue.LineBreakMode = LineBreakMode.WordWrap;
        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Hosts reporting this"), hostsValue },
        });

        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Date Added"), FieldValue("SelectedEntry.DateAdded", "{0:d}") },
        });

        drawerStack.Children.Add(new VerticalStackLayout
        {
            Spacing = 2,
            Children = { FieldCaption("Date Removed"), FieldValue("SelectedEntry.DateRemoved", "{0:d}") },
        });

        var entryActions = new HorizontalStackLayout { Spacing = 8, Margin = new Thickness(0, 4, 0, 0) };

        var markRemovedButton = new RadButton { Text = "Mark Removed", Padding = new Thickness(10, 4) };
        markRemovedButton.SetBinding(Button.CommandProperty, "MarkRemovedCommand");
        entryActions.Children.Add(markRemovedButton);

        var restoreButton = new RadButton { Text = "Restore", Padding = new Thickness(10, 4) };
        restoreButton.SetBinding(Button.CommandProperty, "RestoreSelectedCommand");
        entryActions.Children.Add(restoreButton);

        drawerStack.Children.Add(entryActions);

        var deleteButton = new RadButton { Text = "Delete from list", Padding = new Thickness(10, 4), HorizontalOptions = LayoutOptions.Start };
        deleteButton.SetBinding(Button.CommandProperty, "DeleteSelectedCommand");
        drawerStack.Children.Add(deleteButton);

        drawer.Content = new ScrollView { Content = drawerStack };
        body.Children.Add(drawer);

        root.Children.Add(body);

        // Bulk update dialog
        var bulkUpdateView = new ListBulkUpdateView();
        bulkUpdateView.SetBinding(BindableObject.BindingContextProperty, "BulkUpdate");

        var bulkUpdateDialog = new DialogOverlay();
        Grid.SetRow(bulkUpdateDialog, 0);
        Grid.SetRowSpan(bulkUpdateDialog, 3);
        bulkUpdateDialog.SetBinding(DialogOverlay.IsOpenProperty, new Binding("BulkUpdateOpen", BindingMode.OneWay) { FallbackValue = false });
        bulkUpdateDialog.SetBinding(DialogOverlay.TitleProperty, "BulkUpdate.Title");
        bulkUpdateDialog.SetValue(DialogOverlay.SizeKeyProperty, "NESSviewer.PortsList.BulkUpdate");
        bulkUpdateDialog.SetValue(DialogOverlay.DefaultWidthProperty, 620d);
        bulkUpdateDialog.SetValue(DialogOverlay.DefaultHeightProperty, 640d);
        bulkUpdateDialog.SetValue(DialogOverlay.MinDialogWidthProperty, 480d);
        bulkUpdateDialog.SetValue(DialogOverlay.MinDialogHeightProperty, 320d);
        bulkUpdateDialog.SetBinding(DialogOverlay.CloseCommandProperty, "BulkUpdate.CancelCommand");
        bulkUpdateDialog.SetValue(DialogOverlay.DialogContentProperty, bulkUpdateView);
        root.Children.Add(bulkUpdateDialog);

        Content = root;
    }

    private PortsListViewModel? ViewModel => BindingContext as PortsListViewModel;

    /// <summary>True when the list's file controls are usable (not while the list is busy).</summary>
    private bool EnsureFileControlsActive() => ViewModel is { FileControlsEnabled: true };

    /// <summary>
    /// Shared by the "Add from Scan" and add-flag buttons; nothing runs unless a view model is
    /// bound and FileControlsEnabled is true.
    /// </summary>
    private void OnAddItemsClicked(object? sender, EventArgs e)
    {
        if (!EnsureFileControlsActive()) return;
        ViewModel?.AddItemsCommand.Execute(false);
    }

    private void OnRemoveItemsClicked(object? sender, EventArgs e)
    {
        if (!EnsureFileControlsActive()) return;
        ViewModel?.RemoveItemsCommand.Execute(null);
    }

    private async void OnGridSelectionChanged(object? sender, Telerik.Maui.Controls.DataGrid.DataGridSelectionChangedEventArgs e)
    {
        if (ViewModel is null) return;
        var selected = listGrid.SelectedItems;
        // Runs before the early returns, so button states also update when the selection is
        // cleared.
        ViewModel.RemoveCheckedCommand.NotifyCanExecuteChanged();
        ViewModel.RestoreSelectedCommand.NotifyCanExecuteChanged();
        ViewModel.DeleteSelectedCommand.NotifyCanExecuteChanged();
        ViewModel.OpenBulkUpdateCommand.NotifyCanExecuteChanged();
        if (selected is not { Count: > 0 }) return;
        if (!BaseViewModel.ShouldAutoOpenFile(e.RemovedItems)) return;
        if (ViewModel.BulkUpdateOpen) return;
        if (selected[0] is not PortsListEntry entry) return;
        if (_opening) return;    // already opening — don't stack a second one
        _opening = true;
        try
        {
            // When the view model's selection differs from the grid's, it is synced instead of
            // opened; finally still clears _opening.
            if (!BaseViewModel.IsSameListSelection(ViewModel.SelectedEntries, selected))
            {
                ViewModel.SetSelectedEntries(ViewModel.SelectedEntries, listGrid.SelectedItems);
                return;
            }
            // _opening stays true until this await completes, so selection changes raised
            // meanwhile return at the guard above.
            await ViewModel.OpenItem(entry);
        }
        finally { _opening = false; }
    }
}
