/*
 * Builds the whole view in code, binding each control by path to the binding context; the picker
 * overlay spans all five root rows so it sits over the header, expanders, toolbar and grid.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Internals;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Maui.DataGridKit.Selection;
using VelriLio.Maui.DataGridKit.ToolTips;
using VelriLio.Maui.DataGridKit.Toolbar;
using VelriLio.Maui.EmassKit.ViewModels;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace VelriLio.Maui.EmassKit.Views;

public partial class CreateTrImportView : ContentView
{
    private RadDataGrid trImportGrid;

    /// <summary>
    /// Tells nullable analysis that trImportGrid is assigned once this method returns.
    /// </summary>
    [MemberNotNull(nameof(trImportGrid))]
    private void InitializeComponent()
    {
        var dangerButtonStyle = new Style(typeof(ButtonToolbarItemView))
        {
            Setters =
            {
                new Setter { Property = LabelToolbarItemView.DisplayOptionsProperty, Value = ToolbarItemDisplayOptions.Text },
                new Setter { Property = RadBorderContentView.BackgroundColorProperty, Value = new DynamicResource("RadErrorSubtleColor") },
                new Setter { Property = LabelToolbarItemView.TextColorProperty, Value = new DynamicResource("RadErrorOnSubtleColor") },
                new Setter { Property = RadBorderContentView.BorderBrushProperty, Value = new DynamicResource("RadErrorColor") },
                new Setter { Property = RadBorderContentView.BorderThicknessProperty, Value = new Thickness(1) },
                new Setter { Property = RadBorderContentView.CornerRadiusProperty, Value = new Thickness(4) },
                new Setter
                {
                    Property = RadBorderContentView.ContentPaddingProperty,
                    Value = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? new Thickness(14, 8) : new Thickness(16, 10),
                },
            },
        };
        Resources.Add("TrDangerButtonStyle", dangerButtonStyle);

        // Header: title, source buttons and composition options.
        var headerPanel = new VerticalStackLayout { Spacing = 6 };
        Grid.SetRow(headerPanel, 0);
        headerPanel.Children.Add(new Label
        {
            Text = "Create Test Result Import",
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
        });
        headerPanel.Children.Add(new Label
        {
            Text = "Compose eMASS test results from prioritized sources. Each AP's combined text is kept within the character limit.",
            FontSize = 12,
        });

        var sourceButtons = new HorizontalStackLayout { Spacing = 8 };
        sourceButtons.Children.Add(CreateCommandButton("Add Non-Compliant", "AddNonCompliantCommand"));
        sourceButtons.Children.Add(CreateCommandButton("Add Compliant", "AddCompliantCommand"));
        sourceButtons.Children.Add(CreateCommandButton("Add AP Offline", "AddApOfflineCommand"));
        sourceButtons.Children.Add(CreateCommandButton("Add Previous", "AddPreviousCommand"));
        sourceButtons.Children.Add(CreateCommandButton("Add CSV…", "AddCsvCommand"));
        var busyIndicator = new ActivityIndicator();
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
        sourceButtons.Children.Add(busyIndicator);
        headerPanel.Children.Add(sourceButtons);

        var optionsRow = new HorizontalStackLayout { Spacing = 12 };
        optionsRow.Children.Add(new Label { Text = "Tested by:", VerticalOptions = LayoutOptions.Center });
        var testedByEntry = new Entry { WidthRequest = 180 };
        testedByEntry.SetBinding(Entry.TextProperty, "TestedBy", BindingMode.TwoWay);
        optionsRow.Children.Add(testedByEntry);
        optionsRow.Children.Add(new Label { Text = "Date tested:", VerticalOptions = LayoutOptions.Center });
        var dateTestedPicker = new DatePicker();
        dateTestedPicker.SetBinding(DatePicker.DateProperty, "DateTested", BindingMode.TwoWay);
        optionsRow.Children.Add(dateTestedPicker);
        optionsRow.Children.Add(new Label { Text = "Character limit:", VerticalOptions = LayoutOptions.Center });
        var characterLimitEntry = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 80 };
        characterLimitEntry.SetBinding(Entry.TextProperty, "CharacterLimitText", BindingMode.TwoWay);
        optionsRow.Children.Add(characterLimitEntry);

        var charLimitCard = new StatusCard();
        charLimitCard.SetValue(StatusCard.TitleProperty, "Character Limit");
        charLimitCard.SetBinding(StatusCard.StateProperty, "CharLimitDashboard");
        charLimitCard.SetBinding(StatusCard.DetailProperty, "CharLimitDetail");
        optionsRow.Children.Add(charLimitCard);

        var excludeInheritedPanel = new HorizontalStackLayout { Spacing = 4 };
        var excludeInheritedCheck = new CheckBox { VerticalOptions = LayoutOptions.Center };
        excludeInheritedCheck.SetBinding(CheckBox.IsCheckedProperty, "ExcludeInherited", BindingMode.TwoWay);
        excludeInheritedPanel.Children.Add(excludeInheritedCheck);
        excludeInheritedPanel.Children.Add(new Label { Text = "Exclude inherited", VerticalOptions = LayoutOptions.Center });
        optionsRow.Children.Add(excludeInheritedPanel);
        optionsRow.Children.Add(CreateCommandButton("Export to Excel…", "ExportCommand"));
        headerPanel.Children.Add(optionsRow);

        // Source priorities.
        var priorityList = new VerticalStackLayout { Spacing = 2, Padding = new Thickness(0, 6) };
        priorityList.SetBinding(BindableLayout.ItemsSourceProperty, "Priorities");
        BindableLayout.SetItemTemplate(priorityList, new DataTemplate(CreatePriorityItem));
        var priorityExpander = new RadExpander
        {
            HeaderText = "Source priority and text",
            IsExpanded = false,
            Content = priorityList,
        };
        Grid.SetRow(priorityExpander, 1);

        // Entries grid.
        trImportGrid = new RadDataGrid
        {
            StyleId = nameof(trImportGrid),
            AutoGenerateColumns = false,
            UserGroupMode = DataGridUserGroupMode.Enabled,
            UserFilterMode = DataGridUserFilterMode.Enabled,
            SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.Row,
        };
        Grid.SetRow(trImportGrid, 3);
        trImportGrid.SelectionChanged += OnEntrySelectionChanged;
        trImportGrid.SetBinding(RadDataGrid.ItemsSourceProperty, "Entries");
        trImportGrid.SetValue(GridPersistence.KeyProperty, "EmassKit.CreateTrImport");
        trImportGrid.SetValue(GridCellToolTips.ColumnsProperty, "ApAcronym, ControlAcronym, TestResults");
        trImportGrid.SetValue(GridRowSelection.IsEnabledProperty, true);
        trImportGrid.SetBinding(GridRowSelection.SelectedItemsProperty, "SelectedEntries");
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "ApAcronym", HeaderText = "AP Acronym", Width = 140 });
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "ControlAcronym", HeaderText = "Control Acronym", Width = 130 });
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Cci", HeaderText = "CCI", Width = 100, IsVisible = false });
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Inherited", HeaderText = "Inherited", Width = 100 });
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "ComplianceStatus", HeaderText = "Compliance Status", Width = 140 });
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "TestResults", HeaderText = "Test Results", Width = 320 });
        trImportGrid.Columns.Add(new DataGridNumericalColumn { PropertyName = "CharacterCount", HeaderText = "Character Count", Width = 120 });
        trImportGrid.Columns.Add(new DataGridDateColumn { PropertyName = "DateTested", HeaderText = "Date Tested", Width = 110 });
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "TestedBy", HeaderText = "Tested By", Width = 110 });
        trImportGrid.Columns.Add(new DataGridDateColumn { PropertyName = "LastDateTested", HeaderText = "Last Date Tested", Width = 130 });
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Frequency", HeaderText = "Frequency", Width = 110, IsVisible = false });
        trImportGrid.Columns.Add(new DataGridTextColumn { PropertyName = "DueForTest", HeaderText = "Due for Test?", Width = 120, IsVisible = false });
        trImportGrid.Columns.Add(new DataGridTemplateColumn
        {
            HeaderText = "",
            CellContentTemplate = new DataTemplate(CreateEntryCell),
        });

        // Toolbar above the entries grid.
        var removeSelectedItem = new ButtonToolbarItem { Text = "Remove Selected" };
        removeSelectedItem.SetValue(Telerik.Maui.Controls.ToolbarItem.StyleProperty, dangerButtonStyle);
        removeSelectedItem.Clicked += OnRemoveSelectedClicked;
        var gridToolbar = new DataGridToolbar();
        Grid.SetRow(gridToolbar, 2);
        gridToolbar.SetValue(DataGridToolbar.AssociatedDataGridProperty, trImportGrid);
        gridToolbar.SetValue(DataGridToolbar.ExcelFileNameProperty, "TestResultImport.xlsx");
        gridToolbar.SetValue(DataGridToolbar.CsvFileNameProperty, "TestResultImport.csv");
        gridToolbar.SetValue(DataGridToolbar.ActionItemProperty, removeSelectedItem);

        // Full text of the selected entry.
        var selectedResultsLabel = new Label { Padding = new Thickness(6) };
        selectedResultsLabel.SetBinding(Label.TextProperty, "SelectedEntry.TestResults");
        var selectedResultsExpander = new RadExpander
        {
            HeaderText = "Selected Test Results",
            IsExpanded = false,
            Content = new ScrollView { MaximumHeightRequest = 180, Content = selectedResultsLabel },
        };
        Grid.SetRow(selectedResultsExpander, 4);

        // Candidate picker dialog.
        var pickerOptions = new HorizontalStackLayout { Spacing = 8 };
        Grid.SetRow(pickerOptions, 1);
        var pickerHeading = new Label { VerticalOptions = LayoutOptions.Center };
        pickerHeading.SetBinding(Label.TextProperty, "PickerHeading");
        pickerOptions.Children.Add(pickerHeading);
        var pickerExcludeInheritedCheck = new CheckBox { VerticalOptions = LayoutOptions.Center };
        pickerExcludeInheritedCheck.SetBinding(CheckBox.IsCheckedProperty, "PickerExcludeInherited", BindingMode.TwoWay);
        pickerOptions.Children.Add(pickerExcludeInheritedCheck);
        pickerOptions.Children.Add(new Label { Text = "Exclude inherited", VerticalOptions = LayoutOptions.Center });

        var candidateGrid = new RadDataGrid
        {
            AutoGenerateColumns = false,
            UserFilterMode = DataGridUserFilterMode.Enabled,
            UserGroupMode = DataGridUserGroupMode.Enabled,
        };
        Grid.SetRow(candidateGrid, 2);
        candidateGrid.SetBinding(RadDataGrid.ItemsSourceProperty, "Candidates");
        candidateGrid.SetValue(GridRowSelection.IsEnabledProperty, true);
        candidateGrid.SetBinding(GridRowSelection.SelectedItemsProperty, "CandidateSelection");
        candidateGrid.Columns.Add(new DataGridTextColumn { PropertyName = "ApAcronym", HeaderText = "AP Acronym", Width = 140 });
        candidateGrid.Columns.Add(new DataGridTextColumn { PropertyName = "ControlAcronym", HeaderText = "Control Acronym", Width = 130 });
        candidateGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Inherited", HeaderText = "Inherited", Width = 90 });
        candidateGrid.Columns.Add(new DataGridTextColumn { PropertyName = "ComplianceStatus", HeaderText = "Compliance Status", Width = 140 });
        candidateGrid.Columns.Add(new DataGridTextColumn { PropertyName = "TestResults", HeaderText = "Test Results", Width = 320 });
        candidateGrid.Columns.Add(new DataGridTextColumn { PropertyName = "Frequency", HeaderText = "Frequency", Width = 110 });
        candidateGrid.Columns.Add(new DataGridTextColumn { PropertyName = "DueForTest", HeaderText = "Due for Test?", Width = 120 });
        candidateGrid.Columns.Add(new DataGridDateColumn { PropertyName = "LastDateTested", HeaderText = "Last Date Tested", Width = 130 });

        var pickerButtons = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.End };
        Grid.SetRow(pickerButtons, 3);
        pickerButtons.Children.Add(CreateCommandButton("Add All", "PickerAddAllCommand"));
        pickerButtons.Children.Add(CreateCommandButton("Add Selected", "PickerAddSelectedCommand"));
        pickerButtons.Children.Add(CreateCommandButton("Cancel", "PickerCancelCommand"));

        var pickerContent = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
            },
            RowSpacing = 8,
        };
        pickerContent.Children.Add(pickerOptions);
        pickerContent.Children.Add(candidateGrid);
        pickerContent.Children.Add(pickerButtons);

        var pickerOverlay = new DialogOverlay();
        Grid.SetRowSpan(pickerOverlay, 5);
        pickerOverlay.SetBinding(DialogOverlay.IsOpenProperty, "IsPickerOpen", BindingMode.OneWay);
        pickerOverlay.SetBinding(DialogOverlay.TitleProperty, "PickerTitle");
        pickerOverlay.SetValue(DialogOverlay.SizeKeyProperty, "EmassKit.CreateTrImport.Picker");
        pickerOverlay.SetValue(DialogOverlay.DefaultWidthProperty, 1100d);
        pickerOverlay.SetValue(DialogOverlay.DefaultHeightProperty, 700d);
        pickerOverlay.SetValue(DialogOverlay.MinDialogWidthProperty, 480d);
        pickerOverlay.SetValue(DialogOverlay.MinDialogHeightProperty, 320d);
        pickerOverlay.SetBinding(DialogOverlay.CloseCommandProperty, "PickerCancelCommand");
        pickerOverlay.SetValue(DialogOverlay.DialogContentProperty, pickerContent);

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
            },
            Padding = new Thickness(12),
            RowSpacing = 8,
        };
        rootGrid.Children.Add(headerPanel);
        rootGrid.Children.Add(priorityExpander);
        rootGrid.Children.Add(gridToolbar);
        rootGrid.Children.Add(trImportGrid);
        rootGrid.Children.Add(selectedResultsExpander);
        rootGrid.Children.Add(pickerOverlay);

        Content = rootGrid;
    }

    private static RadButton CreateCommandButton(string text, string commandPath)
    {
        var button = new RadButton { Text = text };
        // The command resolves by path from the inherited BindingContext, so a misspelled path
        // leaves the button without a command.
        button.SetBinding(RadButton.CommandProperty, commandPath);
        return button;
    }
}
