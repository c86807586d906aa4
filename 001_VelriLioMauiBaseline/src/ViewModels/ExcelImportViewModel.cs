/*
 * Backs an Excel host import dialog and writes its result into the shared document. The
 * constructor fixes the field rows and starts reading the workbook in the background. Picking the
 * first sheet, or any later change of sheet or header row, rereads the file and rebuilds the
 * column choices with guessed mappings. Import turns the chosen columns into field-to-index
 * mappings, requires Hostname, applies the rows to the document, then reports through the caller's
 * callbacks and closes.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services.Export;
using VelriLio.Maui.Baseline.Services.Import;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Drives the Excel host import dialog: lists the workbook's sheets, reads the chosen
/// sheet, renders its header row, and auto-maps columns to <see cref="ExcelHostField"/>s —
/// the user tweaks the dropdowns then imports.
/// </summary>
public sealed partial class ExcelImportViewModel : ObservableObject
{
    /// <summary>Sentinel option label for an unmapped field.</summary>
    public const string NotMapped = "(not mapped)";

    private readonly BaselineDocument _document;
    private readonly IBaselineExcelService _excel;
    private readonly string _filePath;
    private readonly Action<string> _onApplied;
    private readonly Action _onClosed;

    /// <summary>
    /// Rows of the most recent successful read. It stays null before the first read finishes and is
    /// reset after a failed one, which makes Import refuse.
    /// </summary>
    private ExcelSheetData? _data;
    /// <summary>
    /// Raised by each refresh so that a read which finishes late can tell it has been superseded.
    /// </summary>
    private int _refreshVersion;

    // Names of the workbook's worksheets.
    public ObservableCollection<string> WorksheetNames { get; } = new();

    public ExcelImportViewModel(
        BaselineDocument document,
        IBaselineExcelService excel,
        string filePath,
        bool forceBattery,
        Action<string> onApplied,
        Action onClosed)
    {
        _document = document;
        _excel = excel;
        _filePath = filePath;
        _onApplied = onApplied;
        _onClosed = onClosed;

        // With forceBattery set the toggle is locked, but AddBattery keeps its default of true, so
        // the import still adds the battery.
        BatteryEditable = !forceBattery;

        MappingRows = new[]
        {
            new ExcelFieldMappingViewModel(ExcelHostField.Hostname, "Hostname", required: true),
            new ExcelFieldMappingViewModel(ExcelHostField.Ip, "IP"),
            new ExcelFieldMappingViewModel(ExcelHostField.Mac, "MAC"),
            new ExcelFieldMappingViewModel(ExcelHostField.Fqdn, "FQDN"),
            new ExcelFieldMappingViewModel(ExcelHostField.Os, "OS"),
            new ExcelFieldMappingViewModel(ExcelHostField.AssetType, "Asset Type"),
            new ExcelFieldMappingViewModel(ExcelHostField.Manufacturer, "Manufacturer"),
            new ExcelFieldMappingViewModel(ExcelHostField.Model, "Model"),
            new ExcelFieldMappingViewModel(ExcelHostField.Firmware, "Firmware"),
            new ExcelFieldMappingViewModel(ExcelHostField.Location, "Location"),
            new ExcelFieldMappingViewModel(ExcelHostField.Comment, "Comment"),
        };

        // Started without awaiting, after MappingRows exists, because the refresh it leads to
        // rebuilds those rows. Failures surface only through StatusMessage.
        _ = InitializeAsync();
    }

    public string FileName => Path.GetFileName(_filePath);
    public IReadOnlyList<ExcelFieldMappingViewModel> MappingRows { get; }
    public bool BatteryEditable { get; }

    // The sheet whose contents are currently loaded.
    [ObservablePropertyAttribute]
    private string? _selectedWorksheet;

    // 1-based header row. Text-backed so a half-typed value isn't rejected mid-keystroke.
    [ObservablePropertyAttribute]
    private string _headerRowText = "1";

    [ObservablePropertyAttribute]
    private string _headersPreview = "";

    [ObservablePropertyAttribute]
    private bool _addBattery = true;

    [ObservablePropertyAttribute]
    private string _statusMessage = "Reading workbook…";

    /// <summary>
    /// Falls back to 1 for blank, non-numeric or below-1 input, so "0" or "ab" reads row 1 and " 3
    /// " reads row 3.
    /// </summary>
    private int HeaderRow =>
        int.TryParse(HeaderRowText?.Trim(), out var v) && v >= 1 ? v : 1;

    private async Task InitializeAsync()
    {
        try
        {
            IReadOnlyList<string> sheets;
            // The file is reopened for every read, and the stream is disposed before any results
            // are handled.
            await using (var stream = File.OpenRead(_filePath))
            {
                sheets = await _excel.ListWorksheetsAsync(stream);
            }

            if (sheets.Count == 0)
            {
                StatusMessage = "The workbook contains no worksheets.";
                return;
            }

            foreach (var name in sheets)
            {
                WorksheetNames.Add(name);
            }

            // Setting the property fires OnSelectedWorksheetChanged, which performs the first
            // sheet read.
            SelectedWorksheet = sheets[0];
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to read workbook: " + ex.Message;
        }
    }

    partial void OnSelectedWorksheetChanged(string? value) => _ = RefreshAsync();

    partial void OnHeaderRowTextChanged(string value) => _ = RefreshAsync();

    // Re-read whenever the selected sheet or the header row changes — versioned by
    // _refreshVersion so a superseded in-flight read can't clobber the result of a newer one.
    private async Task RefreshAsync()
    {
        var sheet = SelectedWorksheet;
        if (string.IsNullOrEmpty(sheet))
        {
            return;
        }

        // Captured before the await so it can be compared with the counter once the read returns.
        var version = ++_refreshVersion;

        try
        {
            ExcelSheetData data;
            await using (var stream = File.OpenRead(_filePath))
            {
                data = await _excel.ReadWorksheetAsync(stream, sheet, HeaderRow);
            }

            // A newer refresh began while this one was reading, so its result is dropped to keep
            // the newer result in place.
            if (version != _refreshVersion)
            {
                return;
            }

            _data = data;
            HeadersPreview = data.Headers.Count == 0
                ? "(no headers found)"
                : string.Join("  ·  ", data.Headers);
            RebuildMappings(data.Headers);
            StatusMessage = $"{data.Rows.Count} data row(s) below the header.";
        }
        catch (Exception ex)
        {
            // Stale failures are dropped too, so they can't wipe a newer successful read.
            if (version != _refreshVersion)
            {
                return;
            }

            // Clearing the rows keeps Import from using the previous sheet's data after this sheet
            // failed.
            _data = null;
            HeadersPreview = "";
            StatusMessage = "Unable to read worksheet: " + ex.Message;
        }
    }

    private void RebuildMappings(IReadOnlyList<string> headers)
    {
        // Repeated headers get a " (n)" suffix so each option stays distinct.
        var options = new List<string>(headers.Count + 1) { NotMapped };
        // Case-insensitive counting labels headers "IP", "ip", "IP" as "IP", "ip (2)", "IP (3)".
        var labelCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var h in headers)
        {
            var label = h;
            if (labelCounts.TryGetValue(h, out var n))
            {
                labelCounts[h] = ++n;
                label = $"{h} ({n})";
            }
            else
            {
                labelCounts[h] = 1;
            }

            options.Add(label);
        }

        // Guessed indexes refer to headers, so each is shifted by one past the NotMapped entry at
        // the front of options. A guess of Hostname at 0 with headers "Name", "IP" selects "Name".
        var guessed = ExcelHostImport.GuessMappings(headers);
        foreach (var row in MappingRows)
        {
            // Every row shares the same options list and is reset, so choices from the previous
            // sheet are discarded.
            row.Options = options;
            row.SelectedOption = guessed.TryGetValue(row.Field, out var idx)
                ? options[idx + 1]
                : NotMapped;
        }
    }

    [RelayCommandAttribute]
    private void Import()
    {
        if (_data is null)
        {
            StatusMessage = "No worksheet data loaded yet.";
            return;
        }

        var mappings = new Dictionary<ExcelHostField, int>();
        foreach (var row in MappingRows)
        {
            // A negative index means the row is left unmapped and is not added.
            var idx = row.SelectedColumnIndex;
            if (idx >= 0)
            {
                mappings[row.Field] = idx;
            }
        }

        // Hostname is the one required field, and import stops here without it.
        if (!mappings.ContainsKey(ExcelHostField.Hostname))
        {
            StatusMessage = "Map the Hostname column before importing.";
            return;
        }

        var result = ExcelHostImport.Apply(_document, _data.Rows, mappings, AddBattery);
        // A zero-host result is told apart by whether rows were skipped for blank hostnames or the
        // sheet had no data rows at all.
        if (result.HostsImported == 0)
        {
            StatusMessage = result.RowsSkipped > 0
                ? $"Nothing imported — all {result.RowsSkipped} row(s) had a blank hostname cell."
                : "Nothing imported — the sheet has no data rows below the header.";
            return;
        }

        var message = $"Imported {result.HostsImported} host(s) from {SelectedWorksheet}.";
        if (result.RowsSkipped > 0)
        {
            message += $" Skipped {result.RowsSkipped} row(s) with a blank hostname.";
        }

        // The success message goes to the caller before the dialog is closed.
        _onApplied(message);
        _onClosed();
    }

    /// <summary>
    /// Closes without calling the applied callback, so this view model makes no change to the
    /// document.
    /// </summary>
    [RelayCommandAttribute]
    private void Cancel() => _onClosed();
}
