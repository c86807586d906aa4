/*
 * Builds a two-part toolbar for a Telerik RadGridView: a summary strip that shows how many rows
 * are selected, and a command strip with buttons to clear filters, reset the grid, freeze or show
 * and hide columns, manage saved layouts, toggle view options and export to Excel or CSV.
 * InitializeComponent builds the styles, toolbars and items in code, and the constructor must call
 * it before anything touches the PART_ fields. Assigning RadGridView moves the SelectionChanged
 * subscription from the old grid to the new one, and most button handlers then act directly on
 * that grid, so they expect it to be set. The reset and View menu handlers write private flags and
 * then call ApplyLayout. Freezing columns and saving layouts are left to subscribers of
 * FreezeColumnSelected and SaveLayoutRequested, and every popup is created anew on each click.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Telerik.Documents.FormatProviders.Csv;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;
using Telerik.Windows.Data;
using Telerik.Maui.Controls;
using VelriLio.Maui.DataGridKit.Models;
using VelriLio.Maui.DataGridKit.Helpers;

namespace VelriLio.Maui.DataGridKit.Toolbar;

[ContentProperty(nameof(RadGridView))]
public partial class DataGridToolbar : ContentView
{
    /// <summary>
    /// Builds the visual tree first, because the later steps touch PART_ fields that
    /// InitializeComponent creates. BindingContext is set to the toolbar itself, so name-only
    /// bindings such as the column chooser's ColumnShowHideList resolve against this instance.
    /// </summary>
    public DataGridToolbar()
    {
        InitializeComponent();
        BindingContext = this;
        // Applies the default SelectionGroup value (false) by hand, because a bindable property's
        // changed callback does not run for a default that was never changed.
        UpdateSelectionDisplay();
        PART_ViewMenu.ItemsSource = ViewOptions;
        PART_ManageLayouts.ItemsSource = Layouts;
    }

    /// <summary>
    /// Creates the styles and both toolbars with their items, wires each button's Clicked handler
    /// and tooltip, and sets a row FlexLayout holding both toolbars as Content. The summary toolbar
    /// may grow and shrink while the command toolbar keeps its size. Styles are assigned directly
    /// to the items and are also registered under Dgk keys. The group style is added without a key,
    /// so it applies implicitly to every GroupToolbarItemView inside this view.
    /// </summary>
    private void InitializeComponent()
    {
        toolbarRoot = this;

        static Setter ResourceSetter(BindableProperty property, string key) =>
            new Setter { Property = property, Value = new DynamicResource(key) };

        static Setter ValueSetter(BindableProperty property, object value) =>
            new Setter { Property = property, Value = value };

        // Spacing between the items of a toolbar group
        Style groupItemStyle = new Style(typeof(GroupToolbarItemView));
        groupItemStyle.Setters.Add(ValueSetter(GroupToolbarItemView.ItemSpacingProperty, 5d));

        // Default look of the toolbar buttons
        Style toolbarButtonStyle = new Style(typeof(ButtonToolbarItemView));
        toolbarButtonStyle.Setters.Add(ResourceSetter(RadBorderContentView.BackgroundColorProperty, "RadBaseSubtleColor"));
        toolbarButtonStyle.Setters.Add(ResourceSetter(LabelToolbarItemView.TextColorProperty, "RadOnSurfaceColor"));
        toolbarButtonStyle.Setters.Add(ResourceSetter(RadBorderContentView.BorderBrushProperty, "RadBorderColor"));
        toolbarButtonStyle.Setters.Add(ValueSetter(RadBorderContentView.BorderThicknessProperty, new Thickness(1)));
        toolbarButtonStyle.Setters.Add(ValueSetter(RadBorderContentView.CornerRadiusProperty, new Thickness(4)));
        toolbarButtonStyle.Setters.Add(ValueSetter(LabelToolbarItemView.DisplayOptionsProperty, ToolbarItemDisplayOptions.Image));

        // Export button, based on the toolbar button
        Style exportButtonStyle = new Style(typeof(ButtonToolbarItemView)) { BasedOn = toolbarButtonStyle };
        exportButtonStyle.Setters.Add(ResourceSetter(RadBorderContentView.BackgroundColorProperty, "RadSuccessColor"));
        exportButtonStyle.Setters.Add(ResourceSetter(LabelToolbarItemView.TextColorProperty, "RadOnSuccessColor"));
        exportButtonStyle.Setters.Add(ResourceSetter(RadBorderContentView.BorderBrushProperty, "RadSuccessEmphasisColor"));

        // View menu drop down button
        Style viewMenuButtonStyle = new Style(typeof(DropDownButtonToolbarItemView));
        viewMenuButtonStyle.Setters.Add(ValueSetter(LabelToolbarItemView.DisplayOptionsProperty, ToolbarItemDisplayOptions.Text));
        viewMenuButtonStyle.Setters.Add(ResourceSetter(RadBorderContentView.BackgroundColorProperty, "RadBaseSubtleColor"));
        viewMenuButtonStyle.Setters.Add(ResourceSetter(LabelToolbarItemView.TextColorProperty, "RadOnSurfaceColor"));
        viewMenuButtonStyle.Setters.Add(ResourceSetter(RadBorderContentView.BorderBrushProperty, "RadBorderColor"));
        viewMenuButtonStyle.Setters.Add(ValueSetter(RadBorderContentView.BorderThicknessProperty, new Thickness(1)));
        viewMenuButtonStyle.Setters.Add(ValueSetter(RadBorderContentView.CornerRadiusProperty, new Thickness(4)));

        // Text action button
        Style actionButtonStyle = new Style(typeof(ButtonToolbarItemView));
        actionButtonStyle.Setters.Add(ValueSetter(LabelToolbarItemView.DisplayOptionsProperty, ToolbarItemDisplayOptions.Text));
        actionButtonStyle.Setters.Add(ResourceSetter(RadBorderContentView.BackgroundColorProperty, "RadBaseSubtleColor"));
        actionButtonStyle.Setters.Add(ResourceSetter(LabelToolbarItemView.TextColorProperty, "RadOnSurfaceColor"));
        actionButtonStyle.Setters.Add(ResourceSetter(RadBorderContentView.BorderBrushProperty, "RadBorderColor"));
        actionButtonStyle.Setters.Add(ValueSetter(RadBorderContentView.BorderThicknessProperty, new Thickness(1)));
        actionButtonStyle.Setters.Add(ValueSetter(RadBorderContentView.CornerRadiusProperty, new Thickness(4)));
        actionButtonStyle.Setters.Add(ValueSetter(RadBorderContentView.ContentPaddingProperty,
            DeviceInfo.Platform == DevicePlatform.MacCatalyst ? new Thickness(14, 8) : new Thickness(16, 10)));

        Resources = new ResourceDictionary
        {
            groupItemStyle,
            { "DgkToolbarButtonStyle", toolbarButtonStyle },
            { "DgkExportButtonStyle", exportButtonStyle },
            { "DgkViewMenuButtonStyle", viewMenuButtonStyle },
            { "DgkActionButtonStyle", actionButtonStyle }
        };

        // Summary toolbar with the selection and total labels
        PART_SelectedLabel = new LabelToolbarItem();
        PART_SelectionGroup = new GroupToolbarItem
        {
            IsVisible = false,
            ControlTemplate = new ControlTemplate(LoadSelectionGroupTemplate)
        };
        PART_SelectionGroup.Items.Add(PART_SelectedLabel);
        PART_TotalLabel = new LabelToolbarItem();

        PART_SummaryToolbar = new RadToolbar
        {
            OverflowMode = ToolbarOverflowMode.None,
            ItemSpacing = 6
        };
        FlexLayout.SetGrow(PART_SummaryToolbar, 1);
        FlexLayout.SetShrink(PART_SummaryToolbar, 1);
        PART_SummaryToolbar.Items.Add(PART_SelectionGroup);
        PART_SummaryToolbar.Items.Add(PART_TotalLabel);

        // Command toolbar with the grid actions
        PART_ClearFilters = new ButtonToolbarItem { Style = toolbarButtonStyle };
        PART_ClearFilters.Clicked += OnClearFiltersClicked;
        ToolTipProperties.SetText(PART_ClearFilters, "Click to clear all grid filters");

        PART_ResetGrid = new ButtonToolbarItem { Style = toolbarButtonStyle };
        PART_ResetGrid.Clicked += OnResetGridClicked;
        ToolTipProperties.SetText(PART_ResetGrid, "Click to reset grid layout to original state");

        PART_FreezeColumns = new ButtonToolbarItem { Style = toolbarButtonStyle };
        PART_FreezeColumns.Clicked += OnFreezeColumnsClicked;
        ToolTipProperties.SetText(PART_FreezeColumns, "Click to choose grid columns to freeze");

        PART_ColumnChooser = new ButtonToolbarItem { Style = toolbarButtonStyle };
        PART_ColumnChooser.Clicked += OnColumnChooserClicked;
        ToolTipProperties.SetText(PART_ColumnChooser, "Click to choose grid columns");

        PART_ManageLayouts = new ButtonToolbarItem { Style = toolbarButtonStyle };
        PART_ManageLayouts.Clicked += OnManageLayoutsClicked;
        ToolTipProperties.SetText(PART_ManageLayouts, "Click to save and load grid layouts");

        PART_ViewMenu = new DropDownButtonToolbarItem
        {
            IsVisible = false,
            Text = "View",
            Style = viewMenuButtonStyle,
            DropDownContentTemplate = new ControlTemplate(LoadViewMenuTemplate)
        };
        ToolTipProperties.SetText(PART_ViewMenu, "Display options for this grid");

        PART_BusyLabel = new LabelToolbarItem();
        PART_BusyGroup = new GroupToolbarItem
        {
            IsVisible = false,
            ControlTemplate = new ControlTemplate(LoadBusyGroupTemplate)
        };
        PART_BusyGroup.Items.Add(PART_BusyLabel);

        PART_ExportExcel = new ButtonToolbarItem { Style = exportButtonStyle };
        PART_ExportExcel.Clicked += OnExportExcelClicked;
        ToolTipProperties.SetText(PART_ExportExcel, "Export grid data to Excel");

        PART_ExportCsv = new ButtonToolbarItem { Style = toolbarButtonStyle };
        PART_ExportCsv.Clicked += OnExportCsvClicked;
        ToolTipProperties.SetText(PART_ExportCsv, "Export grid data to CSV");

        PART_CommandToolbar = new RadToolbar
        {
            ItemSpacing = 9
        };
        FlexLayout.SetGrow(PART_CommandToolbar, 0);
        FlexLayout.SetShrink(PART_CommandToolbar, 0);
        PART_CommandToolbar.Items.Add(PART_ClearFilters);
        PART_CommandToolbar.Items.Add(PART_ResetGrid);
        PART_CommandToolbar.Items.Add(PART_FreezeColumns);
        PART_CommandToolbar.Items.Add(PART_ColumnChooser);
        PART_CommandToolbar.Items.Add(PART_ManageLayouts);
        PART_CommandToolbar.Items.Add(PART_ViewMenu);
        PART_CommandToolbar.Items.Add(PART_BusyGroup);
        PART_CommandToolbar.Items.Add(PART_ExportExcel);
        PART_CommandToolbar.Items.Add(PART_ExportCsv);

        // Both toolbars side by side
        FlexLayout layout = new FlexLayout
        {
            Direction = FlexDirection.Row,
            AlignItems = FlexAlignItems.Center
        };
        layout.Children.Add(PART_SummaryToolbar);
        layout.Children.Add(PART_CommandToolbar);

        Content = layout;
    }

    /// <summary>
    /// When true, shows the group that holds the selection count label; each change goes through
    /// OnSelectionGroupChanged.
    /// </summary>
    public static readonly BindableProperty SelectionGroupProperty =
        BindableProperty.Create(nameof(SelectionGroup), typeof(bool), typeof(DataGridToolbar), defaultValue: false, propertyChanged: OnSelectionGroupChanged);

    /// <summary>
    /// Raised by the layout popup's Create New button with the typed name, only when that name is
    /// not blank. The toolbar does not add to Layouts itself, so a handler has to store the layout.
    /// </summary>
    public event EventHandler<SaveLayoutRequestedEventArgs> SaveLayoutRequested;

    public bool SelectionGroup
    {
        get => (bool)GetValue(SelectionGroupProperty);
        set => SetValue(SelectionGroupProperty, value);
    }

    /// <summary>
    /// The grid this toolbar drives. Because of the ContentProperty attribute, a grid written as
    /// the toolbar's XAML content is assigned here.
    /// </summary>
    public static readonly BindableProperty RadGridViewProperty =
        BindableProperty.Create(nameof(RadGridView), typeof(RadGridView), typeof(DataGridToolbar), propertyChanged: OnRadGridViewChanged);

    public RadGridView RadGridView
    {
        get => (RadGridView)GetValue(RadGridViewProperty);
        set => SetValue(RadGridViewProperty, value);
    }

    /// <summary>
    /// Chooses whether the freeze button or the column chooser button is visible; the default,
    /// ColumnChooser, shows the chooser.
    /// </summary>
    public static readonly BindableProperty FreezeColumnModeProperty =
        BindableProperty.Create(nameof(FreezeColumnMode), typeof(ToolbarFreezeColumnMode), typeof(DataGridToolbar), defaultValue: ToolbarFreezeColumnMode.ColumnChooser, propertyChanged: OnFreezeColumnsModeChanged);

    public ToolbarFreezeColumnMode FreezeColumnMode
    {
        get => (ToolbarFreezeColumnMode)GetValue(FreezeColumnModeProperty);
        set => SetValue(FreezeColumnModeProperty, value);
    }

    public static readonly BindableProperty EnableCollapsingButtonsProperty =
        BindableProperty.Create(nameof(EnableCollapsingButtons), typeof(bool), typeof(DataGridToolbar), defaultValue: false);

    public bool EnableCollapsingButtons
    {
        get => (bool)GetValue(EnableCollapsingButtonsProperty);
        set => SetValue(EnableCollapsingButtonsProperty, value);
    }

    public static readonly BindableProperty ShowClearFiltersButtonProperty =
        BindableProperty.Create(nameof(ShowClearFiltersButton), typeof(bool), typeof(DataGridToolbar), defaultValue: true);

    public bool ShowClearFiltersButton
    {
        get => (bool)GetValue(ShowClearFiltersButtonProperty);
        set => SetValue(ShowClearFiltersButtonProperty, value);
    }

    public static readonly BindableProperty ShowResetGridButtonProperty =
        BindableProperty.Create(nameof(ShowResetGridButton), typeof(bool), typeof(DataGridToolbar), defaultValue: true);

    public bool ShowResetGridButton
    {
        get => (bool)GetValue(ShowResetGridButtonProperty);
        set => SetValue(ShowResetGridButtonProperty, value);
    }

    public static readonly BindableProperty ShowFreezeColumnsButtonProperty =
        BindableProperty.Create(nameof(ShowFreezeColumnsButton), typeof(bool), typeof(DataGridToolbar), defaultValue: false);

    public bool ShowFreezeColumnsButton
    {
        get => (bool)GetValue(ShowFreezeColumnsButtonProperty);
        set => SetValue(ShowFreezeColumnsButtonProperty, value);
    }

    public static readonly BindableProperty ShowColumnChooserButtonProperty =
        BindableProperty.Create(nameof(ShowColumnChooserButton), typeof(bool), typeof(DataGridToolbar), defaultValue: true);

    public bool ShowColumnChooserButton
    {
        get => (bool)GetValue(ShowColumnChooserButtonProperty);
        set => SetValue(ShowColumnChooserButtonProperty, value);
    }

    public static readonly BindableProperty ShowSaveLayoutButtonProperty =
        BindableProperty.Create(nameof(ShowSaveLayoutButton), typeof(bool), typeof(DataGridToolbar), defaultValue: true);

    public bool ShowSaveLayoutButton
    {
        get => (bool)GetValue(ShowSaveLayoutButtonProperty);
        set => SetValue(ShowSaveLayoutButtonProperty, value);
    }

    public static readonly BindableProperty ShowLoadLayoutButtonProperty =
        BindableProperty.Create(nameof(ShowLoadLayoutButton), typeof(bool), typeof(DataGridToolbar), defaultValue: true);

    public bool ShowLoadLayoutButton
    {
        get => (bool)GetValue(ShowLoadLayoutButtonProperty);
        set => SetValue(ShowLoadLayoutButtonProperty, value);
    }

    public static readonly BindableProperty ShowViewMenuButtonProperty =
        BindableProperty.Create(nameof(ShowViewMenuButton), typeof(bool), typeof(DataGridToolbar), defaultValue: true);

    public bool ShowViewMenuButton
    {
        get => (bool)GetValue(ShowViewMenuButtonProperty);
        set => SetValue(ShowViewMenuButtonProperty, value);
    }

    public static readonly BindableProperty ShowBusyIndicatorProperty =
        BindableProperty.Create(nameof(ShowBusyIndicator), typeof(bool), typeof(DataGridToolbar), defaultValue: false);

    public bool ShowBusyIndicator
    {
        get => (bool)GetValue(ShowBusyIndicatorProperty);
        set => SetValue(ShowBusyIndicatorProperty, value);
    }

    public static readonly BindableProperty ShowExportExcelButtonProperty =
        BindableProperty.Create(nameof(ShowExportExcelButton), typeof(bool), typeof(DataGridToolbar), defaultValue: true);

    public bool ShowExportExcelButton
    {
        get => (bool)GetValue(ShowExportExcelButtonProperty);
        set => SetValue(ShowExportExcelButtonProperty, value);
    }

    public static readonly BindableProperty ShowExportCsvButtonProperty =
        BindableProperty.Create(nameof(ShowExportCsvButton), typeof(bool), typeof(DataGridToolbar), defaultValue: true);

    public bool ShowExportCsvButton
    {
        get => (bool)GetValue(ShowExportCsvButtonProperty);
        set => SetValue(ShowExportCsvButtonProperty, value);
    }

    public static readonly BindableProperty BusyLabelTextProperty =
        BindableProperty.Create(nameof(BusyLabelText), typeof(string), typeof(DataGridToolbar), defaultValue: "Processing and loading all grid items...");

    public string BusyLabelText
    {
        get => (string)GetValue(BusyLabelTextProperty);
        set => SetValue(BusyLabelTextProperty, value);
    }

    /// <summary>
    /// Raised by the freeze popup for the column whose check changed and whose frozen state differs
    /// from its check. The toolbar never changes IsFrozen itself.
    /// </summary>
    public event EventHandler<FreezeColumnClickedEventArgs> FreezeColumnSelected;
    public event EventHandler<LayoutClickedEventArgs> LayoutSelected;
    public event EventHandler<ViewOptionsChangedEventArgs> ViewOptionsChanged;

    #region Options for View Menu
    /// <summary>
    /// Order matters: OnResetGridClicked reads these entries by index 0 to 4 into the matching
    /// private flags, so reordering or inserting entries here would mis-map the reset.
    /// </summary>
    public ObservableCollection<GridViewOptions> ViewOptions { get; } = new()
    {
        new() { Text = "Show Filter Bar", Type = GridViewOptionsType.ShowFilterBar },
        new() { Text = "Alternate Rows", Type = GridViewOptionsType.AlternateRowShading },
        new() { Text = "Show Group Panel", Type = GridViewOptionsType.GroupPanel },
        new() { Text = "Show Row Detail", Type = GridViewOptionsType.ShowRowDetail },
        new() { Text = "Multi-Select Rows", Type = GridViewOptionsType.MultiSelectRows }
    };
    #endregion

    #region Layout Collection for ManageLayouts
    /// <summary>
    /// Saved layouts listed in the Manage Layouts popup. The index of the chosen entry is passed to
    /// ApplyLayout, and its Text becomes _currentLayoutName.
    /// </summary>
    public ObservableCollection<GridLayoutOptions> Layouts { get; } = new();
    #endregion

    #region Initial Layout Properties

    // Layout Properties
    private bool _showFilterRow;
    /// <summary>
    /// These flags, together with _showFilterRow above, hold the view settings that the reset and
    /// View menu handlers set just before calling ApplyLayout.
    /// </summary>
    private bool _useAlternateRowColors;
    private bool _useGroupPanel;
    private bool _showRowDetail;
    private bool _useMultiSelect;
    /// <summary>
    /// Text of the last layout loaded from the Manage Layouts popup.
    /// </summary>
    private string _currentLayoutName;

    #endregion


    private static void OnSelectionGroupChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DataGridToolbar toolbar)
            toolbar.UpdateSelectionDisplay();
    }

    /// <summary>
    /// Mirrors SelectionGroup onto the group's visibility; the null check covers a call made before
    /// the group has been created.
    /// </summary>
    private void UpdateSelectionDisplay()
    {
        if (PART_SelectionGroup is not null)
        {
            PART_SelectionGroup.IsVisible = SelectionGroup;
        }

    }

    /// <summary>
    /// The two buttons are mutually exclusive: Toolbar shows only the freeze button, ColumnChooser
    /// shows only the chooser, and a value equal to neither hides both. This runs only when the
    /// mode actually changes, so under the default mode the freeze button keeps its initial
    /// visibility.
    /// </summary>
    private static void OnFreezeColumnsModeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DataGridToolbar tb)
        {
            tb.PART_FreezeColumns.IsVisible = ((ToolbarFreezeColumnMode)newValue == ToolbarFreezeColumnMode.Toolbar);
            tb.PART_ColumnChooser.IsVisible = ((ToolbarFreezeColumnMode)newValue == ToolbarFreezeColumnMode.ColumnChooser);
        }
    }

    private static void OnRadGridViewChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not DataGridToolbar toolbar)
            return;

        // Unsubscribing from the previous grid stops a replaced grid from still updating the
        // selection label.
        if (oldValue is RadGridView oldGridView)
            oldGridView.SelectionChanged -= toolbar.OnGridSelectionChanged;

        if (newValue is RadGridView newGridView)
        {
            // The chooser's visibility is set here because the mode callback never runs for the
            // default mode.
            toolbar.PART_ColumnChooser.IsVisible = toolbar.FreezeColumnMode == ToolbarFreezeColumnMode.ColumnChooser;
            newGridView.SelectionChanged += toolbar.OnGridSelectionChanged;
        }
    }

    /// <summary>
    /// A negative index means nothing is selected. Otherwise the label shows the count of the grid
    /// view's SelectedItems rather than the index; for example, three rows selected under
    /// multi-select gives "Selected: 3".
    /// </summary>
    private void OnGridSelectionChanged(object sender, SelectionChangeEventArgs e)
    {
        // Update the selection label when the choice is made
        PART_SelectedLabel.Text = e.Index < 0
            ? "Selected: None"
            : $"Selected: {RadGridView.View.SelectedItems.Count}";
    }

    #region Event Handlers
    private void OnClearFiltersClicked(object sender, EventArgs e)
    {
        // Call clear grid on the RadGridView
        RadGridView.FilterDescriptors.Clear();
        // Only filters are cleared here; the label is reset to None without reading the grid's
        // actual selection.
        PART_SelectedLabel.Text = "Selected: None";
    }

    /// <summary>
    /// Clears filtering, sorting and grouping, unchecks every view option, and then calls
    /// ApplyLayout with all five flags false.
    /// </summary>
    private void OnResetGridClicked(object sender, EventArgs e)
    {
        // Call clear grid and remove all filters
        RadGridView.FilterDescriptors.Clear();
        RadGridView.SortDescriptors.Clear();
        RadGridView.GroupDescriptors.Clear();
        PART_SelectedLabel.Text = "Selected: None";

        foreach (var option in ViewOptions)
        {
            option.IsChecked = false;
        }

        // Disable Grid Settings
        _showFilterRow = ViewOptions[0].IsChecked;
        // Copies by position, so index 0 is the filter bar and index 4 is multi-select, matching
        // the ViewOptions order. Every option was just unchecked, so each flag ends up false.
        _useAlternateRowColors = ViewOptions[1].IsChecked;
        _useGroupPanel = ViewOptions[2].IsChecked;
        _showRowDetail = ViewOptions[3].IsChecked;
        _useMultiSelect = ViewOptions[4].IsChecked;

        ApplyLayout();
    }

    /// <summary>
    /// Opens a popup that lists every grid column with a check box bound to IsFrozen. Unfrozen
    /// columns are disabled once the frozen count reaches FreezeColumnOption's maximum, while
    /// frozen columns stay enabled so they can be unfrozen. For example, with a maximum of 2 and 2
    /// columns frozen, only those two can be toggled. The limit is checked once, when the popup
    /// opens.
    /// </summary>
    private async void OnFreezeColumnsClicked(object sender, EventArgs e)
    {
        // Call freeze columns on the RadGridView
        // Create popup
        RadPopup popup = new RadPopup();

        // Get a list of the column settings for the popup
        RadDataBoundListBox myList = new RadDataBoundListBox
        {
            ItemsSource = RadGridView.Columns,
            DisplayMemberPath = "Header",
            CheckModeEnabled = true,
            CheckableMemberPath = "IsFrozen"
        };

        foreach (var col in RadGridView.Columns)
        {
            bool isFrozen = FreezeColumnOption.GetIsFrozen(col);
            // Disable unchecked when at max (use UnselectableMemberPath for disabled items)
            col.IsEnabled = isFrozen || (FreezeColumnOption.GetMaxFrozenColumns(RadGridView) > RadGridView.FrozenColumnCount);
        }

        // When a column is clicked, freeze that column if not frozen, unfreeze if frozen
        myList.CheckedItemsChanged += (checkSender, eventArgs) =>
        {
            // Find which item was changed and toggle IsFrozen to match its checked state
            foreach (var item in myList.ItemsSource)
            {
                if (item is RadDataGridColumn column)
                {
                    // Reads the check state from the item's rendered element through
                    // CheckableMemberProperty; a missing element or a non-bool value counts as
                    // unchecked.
                    var checkableValue = myList.GetElement(item)?.GetValue(myList.CheckableMemberProperty);
                    bool shouldBeFrozen = checkableValue as bool? == true;
                        // Only the item named in the event matters, and an event is raised only
                        // when its frozen state and its check disagree. For example, checking an
                        // unfrozen column raises FreezeColumnSelected once, and the loop stops
                        // there.
                        if (ReferenceEquals(eventArgs.Item, column))
                        {
                        if (FreezeColumnOption.GetIsFrozen(column) != shouldBeFrozen)
                        {
                            FreezeColumnSelected?.Invoke(this, new FreezeColumnClickedEventArgs() { Column = column });
                            break;
                        }
                    }
                }
            }
        };
        
        // Create set of instructions for the popup
        Label label = new Label
        {
            Text = "Freeze or unfreeze columns in the grid view",
        };

        StackLayout stackInfo = new StackLayout
        {
            Spacing = 6,
            Padding = 15
        };

        stackInfo.Children.Add(label);
        stackInfo.Children.Add(myList);
        popup.Content = stackInfo;

        // Show the popup
        await popup.ShowAsync();
    }

    /// <summary>
    /// Opens the column show and hide popup. The list that is shown is listView, bound by name to
    /// ColumnShowHideList through the toolbar's own BindingContext, with each check tied to the
    /// column's IsVisible.
    /// </summary>
    private async void OnColumnChooserClicked(object sender, EventArgs e)
    {
        // Create a popup
        RadPopup popup = new RadPopup();
        // Get a list of the column settings for the popup
        UpdateColumnHideShowList();
        RadDataBoundListBox myList = new RadDataBoundListBox
        {
            ItemsSource = RadGridView.Columns,
            DisplayMemberPath = "Header",
            CheckModeEnabled = true,
            CheckableMemberPath = "IsVisible"
        };

        // When a column is unchecked, hide the column
        myList.CheckedItemsChanged += (checkSender, eventArgs) =>
        {
            // 1. Determine Check State of the Event
            var column = eventArgs.Item as RadDataGridColumn;
            bool isChecked = eventArgs.IsChecked;

            // 2. Take Action on the Radio Item
            if (isChecked)
            {
                column.Clear();
            }
            else
            {
                GridFiltering.Helpers.SetColumnVisibilityPreservingClipX(RadGridView, column, visible: false);
                column.Clear();
            }
        };

        // Re-evaluate which columns should be checked and disabled
        UpdateColumnChooserDisplay(myList);

        // Initialize the RadListView for showing columns
        RadDataBoundListBox listView = new RadDataBoundListBox
        {
            WidthRequest = 250,
            HeightRequest = 200,
        };

        // Define a bindable path to the IsVisible property of each column
        listView.CheckableMemberPath = nameof(RadDataGridColumn.IsVisible);

        // Bind the ListView to the ColumnShowHideList property
        listView.SetBinding(RadDataBoundListBox.ItemsSourceProperty, nameof(ColumnShowHideList));
        listView.DisplayMemberPath = "Header";

        // Enable individual checkbox toggling
        listView.CheckModeEnabled = true;
        listView.CheckModeInItemTemplate = true;

        // Subscribe to the event fires by the Telerik ListView and explicitly propagate the changes to the hidden columns of the RadGridView
        // This is needed because the binding mode is OneWay and any changes from the ListView won't propagate automatically to the IsVisible
        listView.CheckedItemsChanged += (s, a) =>
        {
            // 1. Determine Check State of the Event
            var column = a.Item as RadDataGridColumn;
            // Each toggle goes through GridFiltering.Helpers.SetColumnVisibilityPreservingClipX
            // with the new visibility, and the column is cleared after either change.
            bool isChecked = a.IsChecked;

            // 2. Take Action on the Radio Item
            if (isChecked)
            {
                GridFiltering.Helpers.SetColumnVisibilityPreservingClipX(RadGridView, column, visible: true);
                column.Clear();
            }
            else
            {
                GridFiltering.Helpers.SetColumnVisibilityPreservingClipX(RadGridView, column, visible: false);
                column.Clear();
            }

            // After each toggle, ColumnShowHideList is refreshed and the list's ItemsSource is
            // then set directly to the grid's Columns, replacing the value the binding supplied.
            UpdateColumnHideShowList();
            listView.ItemsSource = RadGridView.Columns;
        };

        // Set content of the popup
        popup.Content = listView;

        await popup.ShowAsync();
    }

    /// <summary>
    /// Refreshes Layouts, then opens a popup with a name entry in a fixed 36-unit row, the layout
    /// list taking the remaining height, and Create New and Load buttons. Selecting a list item
    /// loads that layout at once, the same way Load does, and every path closes the popup.
    /// </summary>
    private async void OnManageLayoutsClicked(object sender, EventArgs e)
    {
        UpdateManageLayout();
        RadPopup popup = new RadPopup();
        Entry entry = new Entry
        {
            Placeholder = "Enter Layout Name",
        };

        RadDataBoundListBox myList = new RadDataBoundListBox
        {
            ItemsSource = Layouts,
            DisplayMemberPath = "Text"
        };

        myList.SelectionChanged += (sender, args) =>
        {
            // SelectedIndex is -1 when nothing is selected, so only a real selection applies a
            // layout; the popup is hidden either way.
            if (myList.SelectedIndex > -1)
            {
                ApplyLayout(myList.SelectedIndex);

                _currentLayoutName = Layouts[myList.SelectedIndex].Text;
                popup.SetValue(RadPopup.ChildInstanceProperty, this);
            }

            popup.HideAsync();
        };

        // Create set of instructions for the popup
        Label label = new Label
        {
            Text = "Save layout name or load saved layout",
        };

        Button saveButton = new Button
        {
            Text = "Create New",
            HeightRequest = 31,
            WidthRequest = 15,
            Margin = new Thickness(0)
        };

        Button loadButton = new Button
        {
            Text = "Load",
        };

        RadButtonGroup buttonGroup = new RadButtonGroup
        {
            ItemsSource = new object[] { saveButton, loadButton },
        };

        StackLayout stackInfo = new StackLayout
        {
            Spacing = 6,
            Padding = 15
        };

        Grid grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition(new GridLength(36, GridUnitType.Absolute)));
        grid.RowDefinitions.Add(new RowDefinition(new GridLength(1, GridUnitType.Star)));
        grid.RowDefinitions.Add(new RowDefinition(new GridLength(1, GridUnitType.Auto)));

        stackInfo.Children.Add(label);
        grid.Add(entry, 0, 0);
        grid.Add(myList, 0, 1);
        grid.Add(buttonGroup, 0, 2);
        stackInfo.Children.Add(grid);
        popup.Content = stackInfo;

        saveButton.Clicked += async (s, e) =>
        {
            // A blank or whitespace-only name closes the popup without raising
            // SaveLayoutRequested.
            if (!string.IsNullOrWhiteSpace(entry.Text))
            {
                this.SaveLayoutRequested?.Invoke(this, new SaveLayoutRequestedEventArgs() { LayoutName = entry.Text });
            }

            _ = popup.HideAsync();
        };

        loadButton.Clicked += async (s, e) =>
        {

            // Pressing Load with nothing selected only closes the popup.
            if (myList.SelectedIndex > -1)
            {
                ApplyLayout(myList.SelectedIndex);

                _currentLayoutName = Layouts[myList.SelectedIndex].Text;
                popup.SetValue(RadPopup.ChildInstanceProperty, this);
            }

            _ = popup.HideAsync();
        };

        // Show the popup
        await popup.ShowAsync();

    }

    /// <summary>
    /// Handles a tap on a View menu entry; the entry's GridViewOptions comes from the tapped
    /// button's CommandParameter. Each case stores the negation of the option's current IsChecked,
    /// which is the state it is being toggled to: an unchecked Show Filter Bar sets _showFilterRow
    /// to true. The option's own IsChecked is not changed here. An unrecognized Type leaves every
    /// flag as it was but still calls ApplyLayout.
    /// </summary>
    private void OnViewMenuClicked(object sender, EventArgs e)
    {
        // Get the clicked or touched object
        GridViewOptions itemClicked = (GridViewOptions)((RadTextButton)sender).CommandParameter;
        switch (itemClicked.Type)
        {
            case GridViewOptionsType.ShowFilterBar:
                _showFilterRow = !itemClicked.IsChecked;
                break;
            case GridViewOptionsType.AlternateRowShading:
                _useAlternateRowColors = !itemClicked.IsChecked;
                break;
            case GridViewOptionsType.GroupPanel:
                _useGroupPanel = !itemClicked.IsChecked;
                break;
            case GridViewOptionsType.ShowRowDetail:
                _showRowDetail = !itemClicked.IsChecked;
                break;
            case GridViewOptionsType.MultiSelectRows:
                _useMultiSelect = !itemClicked.IsChecked;
                break;
            default:
                break;
        };

        // Change the display
        ApplyLayout();
    }

    #region Excel & CSV Exports

    /// <summary>
    /// Turns the grid into a workbook through RadXlsxExportOptions. Apple platforms write it with
    /// ExportWorkbook and other platforms with ExportWorkbookInline, and the bytes go to
    /// DownloadAsync without being awaited.
    /// </summary>
    private void OnExportExcelClicked(object sender, EventArgs e)
    {
        // Create workbook from grid and save to binary array
        Workbook workbook = RadXlsxExportOptions.ExportRadGridView(this.RadGridView);
        workbook.History.IsEnabled = true;

        // Create stream and save as Excel doc
        using (MemoryStream memoryStream = new())
        {
            if (OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS())
            {
                RadXlsxExportOptions.ExportWorkbook(workbook, memoryStream);
            }
            else
            {
                RadXlsxExportOptions.ExportWorkbookInline(workbook, memoryStream);
            }
            // ToArray copies the bytes before the using block disposes the stream, so the download
            // does not depend on the stream staying open.
            _= RadGridView.DownloadAsync("RadGridView Export.xlsx", "application/octet-stream", memoryStream.ToArray());
        }
    }

    /// <summary>
    /// Exports the grid's workbook as CSV. Apple platforms use the provider's default encoding,
    /// while other platforms pass UTF-8 explicitly.
    /// </summary>
    private void OnExportCsvClicked(object sender, EventArgs e)
    {
        Workbook workbook = RadGridView.ToWorkbook();

        // Create stream and save as CSV
        MemoryStream ms = new MemoryStream();
        if (OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS())
        {
            CsvFormatProvider provider = new();
            provider.Export(workbook, ms);
        }
        else
        {
            CsvFormatProvider provider = new(System.Text.Encoding.UTF8);
            provider.Export(workbook, ms);
        }

        // The file name is fixed, so every CSV export downloads under the same name.
        _ = RadGridView.DownloadAsync("RadGridView Export.csv", "octet-stream", ms.ToArray());
    }

    #endregion

    #endregion
}
