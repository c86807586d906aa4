/*
 * Builds and wires up three data grids for a software list: a flat grid, a grouped grid and a grid
 * of external software. It also keeps their severity values and notification badges in step with
 * app-wide messages. The constructor subscribes to the messages, and OnHandlerChanged runs
 * InitGrids once the grids have native views. If the views are not ready yet, it defers to
 * OnGridHandlerChanged, which waits for both views, then calls InitGrids and CheckForNessImport.
 * The lists _sw, _swAll, _swGrouped and _swExternal are shared between the message handlers and
 * the grids' ItemsSource bindings.
 */
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.Messaging;
using NESSviewer.Core.Models;
using NorleRia.Messages;
using NorleRia.Models;
using NorleRia.Services;
using NorleRia.Views.Dialogs;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.RemediationPlan;
using Telerik.Licensing.Core;
using Telerik.Maui;
using Telerik.Maui.Controls;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls.Compatibility;
using Telerik.Maui.Export;
using VelriLio.Maui.DataGridKit.Validation;

namespace NorleRia.Views;

public partial class SoftwareListView : ContentView
{
    /// <summary>
    /// Subscribes to messages only; the grids are not configured here because their native views
    /// may not exist yet.
    /// </summary>
    public SoftwareListView()
    {
        InitializeComponent();
        // Registers on the shared WeakReferenceMessenger with this view as recipient, so the
        // subscription does not by itself keep the view alive. Badge refresh is queued to the main
        // thread because it touches UI elements.
        WeakReferenceMessenger.Default.Register<NessDataChangedMessage>(this, (_, _) =>
        {
            MainThread.BeginInvokeOnMainThread(() => UpdateNotificationBadges());
        });
        // Applies a severity change for one CPE to whichever grids the view switch currently
        // shows, again on the main thread.
        WeakReferenceMessenger.Default.Register<VulnerabilityUpdatedMessage>(this, (_, m) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // When toggled, the grouped and external grids are the visible ones. The entry is
                // looked up in _swAll, while the grouped grid is bound to _swGrouped, so this
                // relies on _swGrouped exposing the same entry objects.
                if (ViewSwitch.IsToggled)
                {
                    // FirstOrDefault means only the first entry with a matching CPE is updated. A
                    // missing CPE is skipped, but the grid is still rebound.
                    var sw = _swAll.FirstOrDefault(s => s.CPE == m.Cpe);
                    if (sw is not null) sw.SeverityStr = m.Severity;
                    GridSoftwareGrouped.Rebind();
                    var ext = _swExternal.FirstOrDefault(s => s.CPE == m.Cpe);
                    if (ext is not null) ext.SeverityStr = m.Severity;
                    GridExternalSoftware.Rebind();
                }
                else
                {
                    // The flat view updates _sw, the list bound to GridSoftware, and rebinds only
                    // that grid.
                    var sw = _sw.FirstOrDefault(s => s.CPE == m.Cpe);
                    if (sw is not null) sw.SeverityStr = m.Severity;
                    GridSoftware.Rebind();
                }
            });
        });
    }

    /// <summary>
    /// Runs InitGrids immediately if either grid already has a native view and drops any pending
    /// deferred handlers. Otherwise it attaches OnGridHandlerChanged so setup happens once the
    /// views are created.
    /// </summary>
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        if (GridSoftware.PlatformView is not null || GridSoftwareGrouped.PlatformView is not null)
        {
            InitGrids();
            GridSoftware.HandlerChanged -= OnGridHandlerChanged;
            GridSoftwareGrouped.HandlerChanged -= OnGridHandlerChanged;
        }
        else
        {
            // Both grids get the same handler, and the handler checks both views itself, so
            // whichever grid gets its view last triggers setup.
            GridSoftware.HandlerChanged += OnGridHandlerChanged;
            GridSoftwareGrouped.HandlerChanged += OnGridHandlerChanged;
        }
    }

    private void OnGridHandlerChanged(object? sender, EventArgs e)
    {
        // Requires both native views, unlike OnHandlerChanged, which accepts either. The handlers
        // are detached before InitGrids so this setup runs once per attach.
        if (GridSoftware.PlatformView is not null && GridSoftwareGrouped.PlatformView is not null)
        {
            GridSoftware.HandlerChanged -= OnGridHandlerChanged;
            GridSoftwareGrouped.HandlerChanged -= OnGridHandlerChanged;
            InitGrids();
            CheckForNessImport();
        }
    }

    /// <summary>
    /// Rebuilds all three grids from scratch: it clears columns and descriptors, adds columns in
    /// display order, then binds ItemsSource and rebinds. It is public and can run repeatedly, so
    /// every event hookup below is removed before being added to avoid duplicate handlers.
    /// </summary>
    public void InitGrids()
    {
        GridSoftware.ClearColumns();

        // Builds a new template column per grid, since one column instance is added to each grid.
        // The checkbox mirrors IdentifiedByScan, and SetIsEnabled(false) leaves it shown but not
        // user-editable.
        static DataGridColumn MakeCheckboxCol()
        {
            var tc = new DataTemplateComponent
            {
                Template = new DataTemplate(() =>
                {
                    var cb = new CheckBoxEx();
                    cb.SetBinding(CheckBoxEx.IsCheckedProperty, new Binding("IdentifiedByScan"));
                    CheckboxValidationDecorator.SetIsVisible(cb, true);
                    CheckboxValidationDecorator.SetIsEnabled(cb, false);
                    return cb;
                })
            };
            return new DataGridTemplateColumn { SortingMode = SortingMode.None, CellTemplateComponent = tc };
        }

        // Supplies the filter values for a row: its distinct RawVersions, or nothing for an empty
        // list or a row that is not a SoftwareListEntry. For example, RawVersions of 1.0, 1.0 and
        // 2.0 yields 1.0 and 2.0.
        static IEnumerable<string> GetVersions(object rowData) =>
            rowData is SoftwareListEntry sw
                ? sw.RawVersions.Count > 0 ? sw.RawVersions.Distinct() : Enumerable.Empty<string>()
                : Enumerable.Empty<string>();

        // ---- Non-grouped grid ----
        if (GridSoftware.GroupDescriptors.Count > 0)
            GridSoftware.GroupDescriptors.Clear();

        GridSoftware.AutoGenerateColumns = false;
        GridSoftware.RowIndicatorVisibility = Visibility.Collapsed;
        GridSoftware.ShowFilterButtonInColumnHeader = true;

        GridSoftware.Columns.Add(MakeCheckboxCol());

        var colName = new DataGridTextColumn { PropertyName = "Name", Header = "Name", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default };
        // The filter choices are an array snapshot of distinct names from _swAll taken when
        // InitGrids runs. Entries added to _swAll later do not appear in the filter until
        // InitGrids runs again. The same applies to the vendor filter below.
        colName.FilterConfiguration = new DataGridCheckboxFilterConfiguration
        {
            ItemSource = _swAll.Select(s => s.Name).Distinct().ToArray()
        };
        GridSoftware.Columns.Add(colName);

        var colVersion = new DataGridTextColumn { PropertyName = "Version", Header = "Version", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default };
        // Version shows the single Version property. This separate 150-wide column filters on
        // every raw version via GetVersions, so a row can match a version it does not display.
        var colVersionsFilter = DataGridColumnExtensions.CreateMultiValueFilterColumn("Versions", "Version(s)", 150, GetVersions);
        colVersionsFilter.ShowFilteringUI = true;
        GridSoftware.Columns.Add(colVersion);
        GridSoftware.Columns.Add(colVersionsFilter);

        var colVendor = new DataGridTextColumn { PropertyName = "Vendor", Header = "Vendor", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default };
        colVendor.FilterConfiguration = new DataGridCheckboxFilterConfiguration
        {
            ItemSource = _swAll.Select(s => s.Vendor).Distinct().ToArray()
        };
        GridSoftware.Columns.Add(colVendor);

        // Hostnames are shown in a 120-wide expandable cell with filtering enabled. The grouped
        // grid repeats this column.
        var colMatches = DataGridColumnExtensions.CreateAccordionColumn("Hostnames", "Host(s)", 120, s => s.Hostnames);
        colMatches.ShowFilteringUI = true;
        GridSoftware.Columns.Add(colMatches);

        // Severity is read-only here because it is only changed through
        // VulnerabilityUpdatedMessage. CPE, added next, is neither filterable nor sortable.
        GridSoftware.Columns.Add(new DataGridTextColumn { PropertyName = "SeverityStr", Header = "Vulnerabilities", FormatString = "Vuln", TextAlignment = TextAlignment.Start, SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default, Width = 110, IsReadOnly = true });
        GridSoftware.Columns.Add(new DataGridTextColumn { PropertyName = "CPE", Header = "CPE", SpecialValuesStrategy = SpecialValuesStrategy.Blank, IsFilterable = false, SortingMode = SortingMode.None });
        var colCote = new DataGridTextColumn { PropertyName = "CoteId", Header = "CoTE ID", SpecialValuesStrategy = SpecialValuesStrategy.Blank, IsFilterable = false, SortingMode = SortingMode.Default };
        GridSoftware.Columns.Add(colCote);
        // Removing the handler first keeps OnCoteDataChanged attached exactly once, however many
        // times InitGrids runs.
        CoteApiClient.OnDataChanged -= OnCoteDataChanged;
        CoteApiClient.OnDataChanged += OnCoteDataChanged;

        // ---- Grouped grid ----
        GridSoftwareGrouped.ClearColumns();
        GridSoftwareGrouped.GroupDescriptors.Clear();
        GridSoftwareGrouped.ColumnGroupsDescriptors.Clear();
        GridSoftwareGrouped.AutoGenerateColumns = false;
        GridSoftwareGrouped.RowIndicatorVisibility = Visibility.Collapsed;
        GridSoftwareGrouped.ShowFilterButtonInColumnHeader = true;
        // Groups rows by GroupName with the group descriptor hidden. Unlike the flat grid, the
        // grouped grid has no checkbox filter lists on Name or Vendor and no Versions filter
        // column.
        GridSoftwareGrouped.ColumnGroupsDescriptors.Add(new DataGridColumnGroupDescriptor { PropertyName = "GroupName", IsVisible = false });

        GridSoftwareGrouped.Columns.Add(MakeCheckboxCol());

        var gColName = new DataGridTextColumn { PropertyName = "Name", Header = "Name", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default };
        GridSoftwareGrouped.Columns.Add(gColName);

        GridSoftwareGrouped.Columns.Add(new DataGridTextColumn { PropertyName = "Version", Header = "Version", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default });

        var gColVendor = new DataGridTextColumn { PropertyName = "Vendor", Header = "Vendor", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default };
        GridSoftwareGrouped.Columns.Add(gColVendor);

        var gColMatches = DataGridColumnExtensions.CreateAccordionColumn("Hostnames", "Host(s)", 120, s => s.Hostnames);
        gColMatches.ShowFilteringUI = true;
        GridSoftwareGrouped.Columns.Add(gColMatches);

        GridSoftwareGrouped.Columns.Add(new DataGridTextColumn { PropertyName = "SeverityStr", Header = "Vulnerabilities", FormatString = "Vuln", TextAlignment = TextAlignment.Start, SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default, Width = 110, IsReadOnly = true });

        GridSoftwareGrouped.Columns.Add(new DataGridTextColumn { PropertyName = "CPE", Header = "CPE", SpecialValuesStrategy = SpecialValuesStrategy.Blank, IsFilterable = false, SortingMode = SortingMode.None });
        // In the grouped grid the CoTE ID column is not sortable, whereas the flat grid's colCote
        // uses SortingMode.Default.
        var gColCote = new DataGridTextColumn { PropertyName = "CoteId", Header = "CoTE ID", SpecialValuesStrategy = SpecialValuesStrategy.Blank, IsFilterable = false, SortingMode = SortingMode.None };
        GridSoftwareGrouped.Columns.Add(gColCote);

        // ItemsSource is assigned only after the columns exist, and Rebind then refreshes each
        // grid with the new column set.
        GridSoftware.ItemsSource = _sw;
        GridSoftware.Rebind();

        GridSoftwareGrouped.ItemsSource = _swGrouped;
        GridSoftwareGrouped.Rebind();

        // ---- External Software grid ----
        GridExternalSoftware.ClearColumns();
        GridExternalSoftware.GroupDescriptors.Clear();
        GridExternalSoftware.ColumnGroupsDescriptors.Clear();
        GridExternalSoftware.AutoGenerateColumns = false;
        GridExternalSoftware.RowIndicatorVisibility = Visibility.Collapsed;
        GridExternalSoftware.ShowFilterButtonInColumnHeader = true;
        // The external grid uses the same hidden GroupName grouping but has no Hostnames or CPE
        // columns.
        GridExternalSoftware.ColumnGroupsDescriptors.Add(new DataGridColumnGroupDescriptor { PropertyName = "GroupName", IsVisible = false });

        GridExternalSoftware.Columns.Add(MakeCheckboxCol());

        var extColName = new DataGridTextColumn { PropertyName = "Name", Header = "Name", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default };
        GridExternalSoftware.Columns.Add(extColName);

        GridExternalSoftware.Columns.Add(new DataGridTextColumn { PropertyName = "Version", Header = "Version", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default });

        var extColVendor = new DataGridTextColumn { PropertyName = "Vendor", Header = "Vendor", SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default };
        GridExternalSoftware.Columns.Add(extColVendor);

        var extColSeverity = new DataGridTextColumn { PropertyName = "SeverityStr", Header = "Vulnerabilities", FormatString = "Vuln", TextAlignment = TextAlignment.Start, SpecialValuesStrategy = SpecialValuesStrategy.Blank, SortingMode = SortingMode.Default, Width = 110, IsReadOnly = true };
        GridExternalSoftware.Columns.Add(extColSeverity);

        var extColCote = new DataGridTextColumn { PropertyName = "CoteId", Header = "CoTE ID", SpecialValuesStrategy = SpecialValuesStrategy.Blank, IsFilterable = false, SortingMode = SortingMode.None };
        GridExternalSoftware.Columns.Add(extColCote);

        GridExternalSoftware.ItemsSource = _swExternal;
        GridExternalSoftware.Rebind();

        // All three grids share one selection handler, detached first so that repeated InitGrids
        // calls do not stack it.
        GridSoftware.SelectionChanged -= OnSoftwareSelectionChanged;
        GridSoftware.SelectionChanged += OnSoftwareSelectionChanged;
        GridSoftwareGrouped.SelectionChanged -= OnSoftwareSelectionChanged;
        GridSoftwareGrouped.SelectionChanged += OnSoftwareSelectionChanged;
        GridExternalSoftware.SelectionChanged -= OnSoftwareSelectionChanged;
        GridExternalSoftware.SelectionChanged += OnSoftwareSelectionChanged;
        // Hooks the CVE publish-date import completion the same remove-then-add way, so
        // OnCveCpePublishDatesImported fires once per import.
        _cvePublishDates.DataImportComplete -= OnCveCpePublishDatesImported;
        _cvePublishDates.DataImportComplete += OnCveCpePublishDatesImported;
    }
}
