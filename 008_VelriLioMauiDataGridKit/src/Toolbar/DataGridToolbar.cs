using CommunityToolkit.Maui.Storage;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;
using Telerik.Maui.Controls;
using VelriLio.Maui.DataGridKit.Commands;
using ToolbarItem = Telerik.Maui.Controls.ToolbarItem;

namespace VelriLio.Maui.DataGridKit.Toolbar;

/// <summary>
/// The toolbar above a grid: the page's own <see cref="ActionItem"/>, then clear filters, reset,
/// freeze columns, column chooser, layouts, the "details on row click" toggle and the Excel and
/// CSV exports, each run on <see cref="AssociatedDataGrid"/> through <see cref="GridCommands"/>.
/// </summary>
public class DataGridToolbar : ContentView
{
    public static readonly BindableProperty AssociatedDataGridProperty = BindableProperty.Create(
        nameof(AssociatedDataGrid), typeof(RadDataGrid), typeof(DataGridToolbar), propertyChanged: OnAssociatedDataGridChanged);

    public static readonly BindableProperty ShowDetailsOnClickOptionProperty = BindableProperty.Create(
        nameof(ShowDetailsOnClickOption), typeof(bool), typeof(DataGridToolbar), false,
        propertyChanged: (b, _, n) => ((DataGridToolbar)b)._details.IsVisible = (bool)n);

    public static readonly BindableProperty ExcelFileNameProperty = BindableProperty.Create(
        nameof(ExcelFileName), typeof(string), typeof(DataGridToolbar), "export.xlsx");

    public static readonly BindableProperty CsvFileNameProperty = BindableProperty.Create(
        nameof(CsvFileName), typeof(string), typeof(DataGridToolbar), "export.csv");

    public static readonly BindableProperty ActionItemProperty = BindableProperty.Create(
        nameof(ActionItem), typeof(ToolbarItem), typeof(DataGridToolbar), propertyChanged: OnActionItemChanged);

    /// <summary>On by default; kept per grid key in Preferences ("dgk.view.&lt;key&gt;.detailsOnClick").</summary>
    public static readonly BindableProperty DetailsOnRowClickProperty = BindableProperty.Create(
        nameof(DetailsOnRowClick), typeof(bool), typeof(DataGridToolbar), true, BindingMode.TwoWay, propertyChanged: OnDetailsOnRowClickChanged);

    private readonly RadToolbar _toolbar = new();
    private readonly ButtonToolbarItem _details;

    public DataGridToolbar()
    {
        _toolbar.Items.Add(Button("Clear Filters", "ClearFilters", () => { GridCommands.ClearFilters(Grid); return Task.CompletedTask; }));
        _toolbar.Items.Add(Button("Reset Grid", "ResetGrid", () => GridCommands.ResetGridAsync(Grid)));
        _toolbar.Items.Add(Button("Freeze Columns", "FreezeColumns", () => GridCommands.ShowFreezeColumnsAsync(Grid)));
        _toolbar.Items.Add(Button("Columns", "ColumnChooser", () => GridCommands.ShowColumnChooserAsync(Grid)));
        _toolbar.Items.Add(Button("Layouts", "ManageLayouts", () => GridCommands.ShowLayoutManagerAsync(Grid)));
        _details = Button(DetailsText(true), "DetailsOnClick", () => { DetailsOnRowClick = !DetailsOnRowClick; return Task.CompletedTask; });
        _details.IsVisible = false;
        _toolbar.Items.Add(_details);
        _toolbar.Items.Add(Button("Export Excel", "ExportExcel", ExportExcelAsync));
        _toolbar.Items.Add(Button("Export CSV", "ExportCsv", () => GridCommands.ExportToCsvAsync(Grid, CsvFileName)));
        Content = _toolbar;
    }

    public RadDataGrid? AssociatedDataGrid { get => (RadDataGrid?)GetValue(AssociatedDataGridProperty); set => SetValue(AssociatedDataGridProperty, value); }
    public bool ShowDetailsOnClickOption { get => (bool)GetValue(ShowDetailsOnClickOptionProperty); set => SetValue(ShowDetailsOnClickOptionProperty, value); }
    public string ExcelFileName { get => (string)GetValue(ExcelFileNameProperty); set => SetValue(ExcelFileNameProperty, value); }
    public string CsvFileName { get => (string)GetValue(CsvFileNameProperty); set => SetValue(CsvFileNameProperty, value); }
    public ToolbarItem? ActionItem { get => (ToolbarItem?)GetValue(ActionItemProperty); set => SetValue(ActionItemProperty, value); }
    public bool DetailsOnRowClick { get => (bool)GetValue(DetailsOnRowClickProperty); set => SetValue(DetailsOnRowClickProperty, value); }

    /// <summary>Raised with the new value when "details on row click" is switched.</summary>
    public event EventHandler<bool>? DetailsOnRowClickChanged;

    /// <summary>A table the page registers to export to Excel in place of the grid's rows.</summary>
    public GridExcelService ExcelService { get; } = new();

    /// <summary>Replaces the Excel export: called with the grid and <see cref="ExcelFileName"/>.</summary>
    public Func<RadDataGrid, string, Task>? ExcelExportOverride { get; set; }

    private RadDataGrid Grid => AssociatedDataGrid ?? throw new InvalidOperationException("The toolbar has no AssociatedDataGrid.");

    private Task ExportExcelAsync()
    {
        if (ExcelExportOverride is { } custom)
            return custom(Grid, ExcelFileName);
        if (ExcelService.HasTable)
            return ExcelService.ExportAsync(ExcelFileName);
        return GridCommands.ExportToExcelAsync(Grid, ExcelFileName);
    }

    private static ButtonToolbarItem Button(string text, string id, Func<Task> run) => new()
    {
        Text = text,
        AutomationId = id,
        // A failed action is shown to the user rather than lost.
        Command = new Command(async () =>
        {
            try { await run(); }
            catch (Exception ex) when (Application.Current?.Windows.FirstOrDefault()?.Page is { } page)
            {
                await page.DisplayAlertAsync(text, ex.Message, "OK");
            }
        })
    };

    private static string DetailsText(bool on) => on ? "Details on Click: On" : "Details on Click: Off";

    private string? PreferenceKey => AssociatedDataGrid is { } grid && GridPersistence.GetKey(grid) is { Length: > 0 } key
        ? $"dgk.view.{key}.detailsOnClick"
        : null;

    private static void OnAssociatedDataGridChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var toolbar = (DataGridToolbar)bindable;
        if (oldValue is RadDataGrid old)
            old.PropertyChanged -= toolbar.OnGridPropertyChanged;
        if (newValue is RadDataGrid grid)
            grid.PropertyChanged += toolbar.OnGridPropertyChanged;
        toolbar.LoadDetailsPreference();
    }

    // The grid's layout key may be set after the toolbar is tied to the grid.
    private void OnGridPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == GridPersistence.KeyProperty.PropertyName)
            LoadDetailsPreference();
    }

    private void LoadDetailsPreference()
    {
        if (PreferenceKey is { } key && Preferences.Default.ContainsKey(key))
            DetailsOnRowClick = Preferences.Default.Get(key, true);
    }

    private static void OnDetailsOnRowClickChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var toolbar = (DataGridToolbar)bindable;
        var on = (bool)newValue;
        toolbar._details.Text = DetailsText(on);
        if (toolbar.PreferenceKey is { } key)
            Preferences.Default.Set(key, on);
        toolbar.DetailsOnRowClickChanged?.Invoke(toolbar, on);
    }

    private static void OnActionItemChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var items = ((DataGridToolbar)bindable)._toolbar.Items;
        if (oldValue is ToolbarItem old)
            items.Remove(old);
        // The page's own actions come first.
        if (newValue is ToolbarItem item)
            items.Insert(0, item);
    }
}

/// <summary>
/// A table a page registers with its toolbar: rows and their columns (property name → header
/// text). The toolbar's Excel export then writes this table instead of the grid's rows.
/// </summary>
public sealed class GridExcelService
{
    private System.Collections.IEnumerable? _items;
    private IReadOnlyList<KeyValuePair<string, string>> _columns = Array.Empty<KeyValuePair<string, string>>();

    public bool HasTable => _items is not null;

    /// <summary>Registers the rows to export and their columns; a later call replaces them.</summary>
    public void Table<T>(IEnumerable<T> items, Dictionary<string, string> columns)
    {
        _items = items;
        _columns = columns.ToList();
    }

    /// <summary>Writes the table (a bold header row, then a row per item) and saves it through the file saver.</summary>
    internal async Task ExportAsync(string fileName)
    {
        var workbook = new Workbook();
        var sheet = workbook.Worksheets.Add();
        for (var c = 0; c < _columns.Count; c++)
        {
            sheet.Cells[0, c].SetValueAsText(_columns[c].Value);
            sheet.Cells[0, c].SetIsBold(true);
        }
        var row = 1;
        foreach (var item in _items!.Cast<object>().ToList())
        {
            for (var c = 0; c < _columns.Count; c++)
                sheet.Cells[row, c].SetValueAsText(Convert.ToString(GridCellReader.GetCellValue(item, item.GetType(), _columns[c].Key)) ?? string.Empty);
            row++;
        }
        using var stream = new MemoryStream();
        new XlsxFormatProvider().Export(workbook, stream, null);
        stream.Position = 0;
        var name = fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".xlsx";
        var result = await FileSaver.Default.SaveAsync(name, stream);
        if (result.Exception is { } error and not OperationCanceledException)
            throw error;
    }
}
