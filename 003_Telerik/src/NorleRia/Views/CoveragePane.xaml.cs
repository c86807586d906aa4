using CommunityToolkit.Maui.Converters;
using NorleRia.ViewModels;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
#if WINDOWS
using Microsoft.UI.Xaml;
using MauiWindows = Microsoft.UI.Xaml;
using UIListView = Microsoft.UI.Xaml.Controls.ListView;
using UIButton = Microsoft.UI.Xaml.Controls.Button;
using UITextBox = Microsoft.UI.Xaml.Controls.TextBox;
using UINavigationView = Microsoft.UI.Xaml.Controls.NavigationView;
using UINavigationViewItem = Microsoft.UI.Xaml.Controls.NavigationViewItem;
using UIPasswordBox = Microsoft.UI.Xaml.Controls.PasswordBox;
using UITextBlock = Microsoft.UI.Xaml.Controls.TextBlock;
using UIScrollViewer = Microsoft.UI.Xaml.Controls.ScrollViewer;
using UIAppBarButton = Microsoft.UI.Xaml.Controls.AppBarButton;
using UINumberBox = Microsoft.UI.Xaml.Controls.NumberBox;
#endif

namespace NorleRia.Views;

public partial class CoveragePane : ContentView
{
    private readonly Picker SavedChecksComboControl = new() { AutomationId = "SavedChecks" };
    private readonly Label ImportResultLabel = new() { IsVisible = false };

    // The check's definition above its rows; a row opens the drawer beside them, and the plugin
    // picker shows over the rows while it is open.
    public CoveragePane()
    {
        var rowsGrid = new RadDataGrid { AutomationId = "PresenceRows", AutoGenerateColumns = false, SelectionMode = DataGridSelectionMode.Single };
        rowsGrid.SetBinding(RadDataGrid.ItemsSourceProperty, nameof(CoveragePaneViewModel.Rows));
        rowsGrid.SetBinding(RadDataGrid.SelectedItemProperty, nameof(CoveragePaneViewModel.DrawerRow));
        foreach (var (property, header) in new[] { ("Hostname", "Hostname"), ("Ip", "IP"), ("Os", "OS"), ("Item", "Item"), ("HostStatus", "Result") })
            rowsGrid.Columns.Add(new DataGridTextColumn { PropertyName = property, HeaderText = header });
        rowsGrid.Columns.Add(new DataGridTemplateColumn { HeaderText = "Status", CellContentTemplate = CreateStatusCellTemplate() });

        var closeDrawer = new Button { Text = "✕" };
        closeDrawer.SetBinding(Button.CommandProperty, nameof(CoveragePaneViewModel.CloseDrawerCommand));
        var drawer = new VerticalStackLayout { WidthRequest = 380, Children = { closeDrawer, BuildDrawerFields() } };
        drawer.SetBinding(VisualElement.IsVisibleProperty, nameof(CoveragePaneViewModel.IsDrawerOpen));
        var picker = BuildPluginPicker();
        picker.SetBinding(VisualElement.IsVisibleProperty, nameof(CoveragePaneViewModel.IsPluginPickerOpen));

        var body = new Grid { ColumnDefinitions = { new(GridLength.Star), new(GridLength.Auto) } };
        body.Add(rowsGrid);
        body.Add(drawer, 1);
        body.Add(picker);
        var layout = new Grid { Padding = new Thickness(12, 6), RowSpacing = 6, RowDefinitions = { new(GridLength.Auto), new(GridLength.Auto), new(GridLength.Star) } };
        layout.Add(BuildCoverageDefinitionSection());
        layout.Add(ImportResultLabel, 0, 1);
        layout.Add(body, 0, 2);
        Content = layout;
    }

    private View BuildCoverageDefinitionSection()
    {
        var savedChecksPicker = SavedChecksComboControl;
        savedChecksPicker.SetBinding(Picker.ItemsSourceProperty, nameof(CoveragePaneViewModel.SavedCheckNames));
        savedChecksPicker.SetBinding(Picker.SelectedItemProperty, nameof(CoveragePaneViewModel.SelectedSavedCheck), BindingMode.TwoWay);

        var deleteButton = new Button { Text = "Delete" };
        deleteButton.SetBinding(Button.CommandProperty, nameof(CoveragePaneViewModel.DeleteCheckCommand));

        var checkNameEntry = new Entry();
        checkNameEntry.SetBinding(Entry.TextProperty, nameof(CoveragePaneViewModel.CheckName), BindingMode.TwoWay);

        var saveButton = new Button { Text = "Save" };
        saveButton.SetBinding(Button.CommandProperty, nameof(CoveragePaneViewModel.SaveCheckCommand));

        var editStateLabel = new Label();
        editStateLabel.SetBinding(Label.TextProperty, nameof(CoveragePaneViewModel.EditState));

        var exportButton = new Button { Text = "Export" };
        exportButton.SetBinding(Button.CommandProperty, nameof(CoveragePaneViewModel.ExportChecksCommand));

        var importButton = new Button { Text = "Import" };
        importButton.SetBinding(Button.CommandProperty, nameof(CoveragePaneViewModel.ImportChecksCommand));

        var libraryMessageLabel = new Label();
        libraryMessageLabel.SetBinding(Label.TextProperty, nameof(CoveragePaneViewModel.LibraryMessage));
        libraryMessageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(CoveragePaneViewModel.LibraryMessage), converter: new IsStringNotNullOrEmptyConverter()));

        var collapsedSummaryLabel = new Label();
        collapsedSummaryLabel.SetBinding(Label.TextProperty, nameof(CoveragePaneViewModel.DefinitionSummary));
        var collapsedTap = new TapGestureRecognizer();
        collapsedTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CoveragePaneViewModel.ToggleDefinitionCommand));
        var collapsedHeader = new HorizontalStackLayout { Children = { collapsedSummaryLabel } };
        collapsedHeader.GestureRecognizers.Add(collapsedTap);
        collapsedHeader.SetBinding(VisualElement.IsVisibleProperty, nameof(CoveragePaneViewModel.IsDefinitionCollapsed));

        var expandedSummaryLabel = new Label();
        expandedSummaryLabel.SetBinding(Label.TextProperty, nameof(CoveragePaneViewModel.DefinitionSummary));
        var collapseButton = new Button { Text = "Collapse" };
        collapseButton.SetBinding(Button.CommandProperty, nameof(CoveragePaneViewModel.ToggleDefinitionCommand));

        var matchTypePicker = new Picker();
        matchTypePicker.SetBinding(Picker.ItemsSourceProperty, nameof(CoveragePaneViewModel.MatchTypeOptions));
        matchTypePicker.SetBinding(Picker.SelectedItemProperty, nameof(CoveragePaneViewModel.MatchType), BindingMode.TwoWay);

        var termsLabel = new Label();
        termsLabel.SetBinding(Label.TextProperty, nameof(CoveragePaneViewModel.TermsLabel));

        var pluginIdsEntry = new Entry { AutomationId = "PresenceItems" };
        pluginIdsEntry.SetBinding(Entry.TextProperty, nameof(CoveragePaneViewModel.PluginIds), BindingMode.TwoWay);
        pluginIdsEntry.SetBinding(Entry.PlaceholderProperty, nameof(CoveragePaneViewModel.TermsPlaceholder));

        var pluginPickerButton = new Button { Text = "..." };
        pluginPickerButton.SetBinding(Button.CommandProperty, nameof(CoveragePaneViewModel.OpenPluginPickerCommand));

        var hostPassesPicker = new Picker();
        hostPassesPicker.SetBinding(Picker.ItemsSourceProperty, nameof(CoveragePaneViewModel.HostPassesOptions));
        hostPassesPicker.SetBinding(Picker.SelectedItemProperty, nameof(CoveragePaneViewModel.HostPasses), BindingMode.TwoWay);
        hostPassesPicker.SetBinding(VisualElement.IsEnabledProperty, nameof(CoveragePaneViewModel.IsHostPassesEnabled));

        var expectationPicker = new Picker();
        expectationPicker.SetBinding(Picker.ItemsSourceProperty, nameof(CoveragePaneViewModel.ExpectationOptions));
        expectationPicker.SetBinding(Picker.SelectedItemProperty, nameof(CoveragePaneViewModel.Expectation), BindingMode.TwoWay);

        var scopePicker = new Picker();
        scopePicker.SetBinding(Picker.ItemsSourceProperty, nameof(CoveragePaneViewModel.ScopeOptions));
        scopePicker.SetBinding(Picker.SelectedItemProperty, nameof(CoveragePaneViewModel.Scope), BindingMode.TwoWay);

        var anchorPluginIdsEntry = new Entry();
        anchorPluginIdsEntry.SetBinding(Entry.TextProperty, nameof(CoveragePaneViewModel.AnchorPluginIds), BindingMode.TwoWay);
        anchorPluginIdsEntry.SetBinding(VisualElement.IsVisibleProperty, nameof(CoveragePaneViewModel.IsCustomScope));

        var osIncludesEntry = new Entry();
        osIncludesEntry.SetBinding(Entry.TextProperty, nameof(CoveragePaneViewModel.OsIncludes), BindingMode.TwoWay);

        var osExcludesEntry = new Entry();
        osExcludesEntry.SetBinding(Entry.TextProperty, nameof(CoveragePaneViewModel.OsExcludes), BindingMode.TwoWay);

        var credentialedOnlyCheckBox = new CheckBox();
        credentialedOnlyCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(CoveragePaneViewModel.CredentialedOnly), BindingMode.TwoWay);

        var inScopeCountLabel = new Label();
        inScopeCountLabel.SetBinding(Label.TextProperty, nameof(CoveragePaneViewModel.InScopeCount));

        var presentCountLabel = new Label();
        presentCountLabel.SetBinding(Label.TextProperty, nameof(CoveragePaneViewModel.PresentCount));
        var presentCard = new Border { Content = presentCountLabel, AutomationId = "PresencePresent" };
        var presentTap = new TapGestureRecognizer { CommandParameter = "Present" };
        presentTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CoveragePaneViewModel.ToggleStatusFilterCommand));
        presentCard.GestureRecognizers.Add(presentTap);
        var presentActiveTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding(nameof(CoveragePaneViewModel.PresentCardActive)),
            Value = true
        };
        presentActiveTrigger.Setters.Add(new Setter { Property = Border.StrokeThicknessProperty, Value = 2.0 });
        presentCard.Triggers.Add(presentActiveTrigger);

        var expandedBody = new VerticalStackLayout
        {
            Children =
            {
                new HorizontalStackLayout { Children = { expandedSummaryLabel, collapseButton } },
                matchTypePicker,
                termsLabel,
                new HorizontalStackLayout { Children = { pluginIdsEntry, pluginPickerButton } },
                hostPassesPicker,
                expectationPicker,
                scopePicker,
                anchorPluginIdsEntry,
                osIncludesEntry,
                osExcludesEntry,
                credentialedOnlyCheckBox
            }
        };
        expandedBody.SetBinding(VisualElement.IsVisibleProperty, nameof(CoveragePaneViewModel.IsDefinitionExpanded));

        return new VerticalStackLayout
        {
            Children =
            {
                new HorizontalStackLayout { Children = { savedChecksPicker, deleteButton, checkNameEntry, saveButton, editStateLabel, exportButton, importButton } },
                libraryMessageLabel,
                collapsedHeader,
                expandedBody,
                new HorizontalStackLayout { Children = { inScopeCountLabel, presentCard } }
            }
        };
    }

    private void RefreshSavedChecks()
    {
        this.SavedChecksComboControl.ItemsSource = ((CoveragePaneViewModel?)this.BindingContext)?.SavedCheckNames;
        this.SavedChecksComboControl.SelectedItem = ((CoveragePaneViewModel?)this.BindingContext)?.SelectedSavedCheck;
    }

    private void ApplySelectedSavedCheck()
    {
        this.SavedChecksComboControl.SelectedItem = ((CoveragePaneViewModel?)this.BindingContext)?.SelectedSavedCheck;
    }

    private async void OnDeleteSavedCheckClicked(object? sender, EventArgs e)
    {
        try
        {
            if (((CoveragePaneViewModel?)this.BindingContext)?.DeleteCheckCommand != null)
            {
                await ((CoveragePaneViewModel?)this.BindingContext)!.DeleteCheckCommand.ExecuteAsync(null);
                this.SavedChecksComboControl.SelectedItem = ((CoveragePaneViewModel?)this.BindingContext)?.SelectedSavedCheck;
                this.SavedChecksComboControl.ItemsSource = null;
                this.SavedChecksComboControl.ItemsSource = ((CoveragePaneViewModel?)this.BindingContext)!.SavedCheckNames;
            }
        }
        catch (Exception ex)
        {
            if (this.Window != null)
                await this.Window.Page.DisplayAlertAsync("Delete Failed", ex.Message, "OK");
        }
    }

    private async void OnSaveCheckClicked(object? sender, EventArgs e)
    {
        try
        {
            if (((CoveragePaneViewModel?)this.BindingContext)?.SaveCheckCommand != null)
            {
                await ((CoveragePaneViewModel)this.BindingContext)!.SaveCheckCommand.ExecuteAsync(null);
                this.SavedChecksComboControl.ItemsSource = null;
                this.SavedChecksComboControl.ItemsSource = ((CoveragePaneViewModel?)this.BindingContext)?.SavedCheckNames;
                this.SavedChecksComboControl.SelectedItem = ((CoveragePaneViewModel?)this.BindingContext)?.SelectedSavedCheck;
            }
        }
        catch (Exception ex)
        {
            if (this.Window != null)
                await this.Window.Page.DisplayAlertAsync("Save Failed", ex.Message, "OK");
        }
    }

    private async void OnExportChecksClicked(object? sender, EventArgs e)
    {
        try
        {
            if (((CoveragePaneViewModel?)this.BindingContext)?.ExportChecksCommand != null)
                await ((CoveragePaneViewModel?)this.BindingContext)!.ExportChecksCommand.ExecuteAsync(null);
        }
        catch (Exception ex)
        {
            if (this.Window != null)
                await this.Window.Page.DisplayAlertAsync("Export Failed", ex.Message, "OK");
        }
    }

    private async void OnImportChecksClicked(object? sender, EventArgs e)
    {
        try
        {
            this.ImportResultLabel.IsVisible = false;
            if (((CoveragePaneViewModel?)this.BindingContext)?.ImportChecksCommand != null)
            {
                await ((CoveragePaneViewModel?)this.BindingContext)!.ImportChecksCommand.ExecuteAsync(null);
                this.ImportResultLabel.Text = ((CoveragePaneViewModel?)this.BindingContext)!.LibraryMessage;
                this.ImportResultLabel.IsVisible = true;
            }
        }
        catch (Exception ex)
        {
            if (this.Window != null)
                await this.Window.Page.DisplayAlertAsync("Import Failed", ex.Message, "OK");
        }
    }
}
