using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.Services.Compare;
using VelriLio.Maui.Baseline.Services.Export;
using VelriLio.Maui.Baseline.Services.Import;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Compares an imported spreadsheet (.xlsx / .csv) against the open baseline.
/// </summary>
/// <remarks>
/// <para>It holds the file path rather than having the data handed to it, so the header row
/// and the worksheet can be changed without going back to the file picker. Every change
/// re-reads the file and rebuilds the column mappings; a refresh that comes back late because
/// a newer one already started is dropped rather than applied, since
/// <see cref="IBaselineExcelService.ReadWorksheetAsync"/> can be slow on a large sheet.</para>
/// </remarks>
public sealed partial class BaselineCompareViewModel : ObservableObject
{
    /// <summary>The <see cref="ExcelFieldMappingViewModel.SelectedOption"/> that maps to no column.</summary>
    public const string NotMapped = "(not mapped)";

    private readonly BaselineDocument _document;
    private readonly IBaselineExcelService _excel;
    private readonly IBaselineDialogService _dialogs;
    private readonly string _filePath;
    private readonly Action _onClosed;

    private ExcelSheetData? _data;
    private int _refreshVersion;

    public BaselineCompareViewModel(
        BaselineDocument document,
        IBaselineExcelService excel,
        IBaselineDialogService dialogs,
        string filePath,
        Action onClosed)
    {
        _document = document;
        _excel = excel;
        _dialogs = dialogs;
        _filePath = filePath;
        _onClosed = onClosed;

        MappingRows = new[]
        {
            new ExcelFieldMappingViewModel(ExcelHostField.Hostname, "Hostname", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Ip, "IP", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Mac, "MAC", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Fqdn, "FQDN", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Os, "OS", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.AssetType, "Asset Type", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Manufacturer, "Manufacturer", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Model, "Model", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Firmware, "Firmware", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Location, "Location", required: false),
            new ExcelFieldMappingViewModel(ExcelHostField.Comment, "Comment", required: false),
        };

        // This is not awaited, so the constructor returns before the file is read and
        // StatusMessage keeps "Reading file…" until then. Failures are caught inside and reported
        // through StatusMessage.
        InitializeAsync();
    }

    // ---------------------------------------------------------------
    // Bindable surface
    // ---------------------------------------------------------------

    public string FileName => Path.GetFileName(_filePath);

    /// <summary>
    /// Any extension other than .csv, .tsv or .txt, including an unknown one, is treated as a
    /// workbook.
    /// </summary>
    public bool IsWorkbook => !IsDelimited(_filePath);

    public ObservableCollection<string> WorksheetNames { get; } = [];

    public IReadOnlyList<ExcelFieldMappingViewModel> MappingRows { get; }

    /// <summary>
    /// The fields offered for the match key, named the way the comparison grid names its columns.
    /// </summary>
    public IReadOnlyList<string> MatchFieldOptions { get; } = BaselineCompare.MatchFields
        .Select(Describe)
        .ToList();

    /// <summary>
    /// This must equal one of the MatchFieldOptions strings, or the lookup in Compare finds no
    /// field.
    /// </summary>
    [ObservableProperty] private string _selectedMatchField = Describe(ExcelHostField.Hostname);
    [ObservableProperty] private string? _selectedWorksheet;
    [ObservableProperty] private string _headerRowText = "1";
    [ObservableProperty] private string _headersPreview = "";
    [ObservableProperty] private string _statusMessage = "Reading file…";
    [ObservableProperty] private string _summaryText = "";
    [ObservableProperty] private bool _hasRun;

    public ObservableCollection<HostComparisonRow> Results { get; } = [];

    /// <summary>
    /// This is not awaited. Overlapping calls are sorted out by _refreshVersion.
    /// </summary>
    partial void OnSelectedWorksheetChanged(string? value) => RefreshAsync();

    partial void OnHeaderRowTextChanged(string value) => RefreshAsync();

    // ---------------------------------------------------------------
    // Reading the file and mapping its columns
    // ---------------------------------------------------------------

    private int HeaderRow => int.TryParse(HeaderRowText?.Trim(), out var n) && n >= 1 ? n : 1;

    private async Task InitializeAsync()
    {
        if (!IsWorkbook)
        {
            // CSV/TSV/TXT has no worksheets, so there is nothing to wait for before reading.
            await RefreshAsync();
            return;
        }

        try
        {
            await using var stream = File.OpenRead(_filePath);
            var sheets = await _excel.ListWorksheetsAsync(stream);

            WorksheetNames.Clear();
            foreach (var sheet in sheets)
            {
                WorksheetNames.Add(sheet);
            }

            // With no sheets, SelectedWorksheet stays null, so no read runs and _data stays null.
            // Compare then reports that the file could not be read.
            if (sheets.Count == 0)
            {
                StatusMessage = "That workbook has no worksheets.";
                return;
            }

            // Assigned only after the list is filled, so the RefreshAsync it triggers sees a
            // real worksheet.
            SelectedWorksheet = sheets[0];
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to open {FileName}: {ex.Message}";
        }
    }

    private async Task RefreshAsync()
    {
        // The counter is bumped before any await, so each call holds its own number and only the
        // most recent call may apply its result. A call that returns early for lack of a worksheet
        // still bumps it, which also discards any read already in flight.
        var version = ++_refreshVersion;

        try
        {
            ExcelSheetData data;
            if (IsWorkbook)
            {
                var sheet = SelectedWorksheet;
                if (string.IsNullOrEmpty(sheet))
                {
                    return;
                }

                await using var stream = File.OpenRead(_filePath);
                data = await _excel.ReadWorksheetAsync(stream, sheet, HeaderRow);
            }
            else
            {
                var text = await File.ReadAllTextAsync(_filePath);
                data = DelimitedText.Read(text, HeaderRow);
            }

            // Someone typed another digit while that read was in flight — its result is stale,
            // and applying it would overwrite the mapping the latest read is about to build.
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
            // A stale failure is dropped too, so it cannot blank out the headers and mappings a
            // newer read has already applied.
            if (version != _refreshVersion)
            {
                return;
            }

            _data = null;
            HeadersPreview = "";
            StatusMessage = $"Unable to read {FileName}: {ex.Message}";
        }
    }

    /// <summary>
    /// Gives every mapping row the new worksheet's columns to choose from and pre-selects the
    /// best guess for each field.
    /// </summary>
    private void RebuildMappings(IReadOnlyList<string> headers)
    {
        // NotMapped sits at index 0, so header i is always at options[i + 1]. With headers "Host"
        // and "IP", the options are "(not mapped)", "Host", "IP", and column 1 is options[2].
        var options = new List<string>(headers.Count + 1) { NotMapped };
        var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var header in headers)
        {
            // Real worksheets repeat headers often enough ("Hostname" twice after a merge-over)
            // that writing them verbatim would leave the dropdown with indistinguishable rows.
            var text = header;
            // The lookup ignores case but the label keeps each header's own casing. "Hostname",
            // "Hostname", "hostname" become "Hostname", "Hostname (2)", "hostname (3)".
            if (seen.TryGetValue(header, out var count))
            {
                seen[header] = ++count;
                text = $"{header} ({count})";
            }
            else
            {
                seen[header] = 1;
            }
            options.Add(text);
        }

        var guesses = ExcelHostImport.GuessMappings(headers);

        foreach (var row in MappingRows)
        {
            // Every row gets the same list instance.
            row.Options = options;
            // The guessed index is a header position, so it is shifted by one past NotMapped.
            row.SelectedOption = guesses.TryGetValue(row.Field, out var index) ? options[index + 1] : NotMapped;
        }
    }

    // ---------------------------------------------------------------
    // Comparing, exporting, closing
    // ---------------------------------------------------------------

    [RelayCommand]
    private void Compare()
    {
        if (_data is null)
        {
            StatusMessage = "Nothing to compare — the file could not be read.";
            return;
        }

        // MappingRows holds each field once, so ToDictionary never meets a duplicate key. Only
        // rows with a column index of 0 or more are kept.
        var map = MappingRows
            .Where(r => r.SelectedColumnIndex >= 0)
            .ToDictionary(r => r.Field, r => r.SelectedColumnIndex);

        // The match is found by display text, so MatchFieldOptions, the default at
        // _selectedMatchField and this lookup must all go through Describe.
        var matchField = BaselineCompare.MatchFields.FirstOrDefault(f => Describe(f) == SelectedMatchField);
        if (!map.ContainsKey(matchField))
        {
            StatusMessage = $"Map a column to {Describe(matchField)} first — it is what rows are matched on.";
            return;
        }

        try
        {
            var result = BaselineCompare.Compare(_document, _data.Rows, map, matchField);

            // Cleared first, so a second run replaces the grid instead of appending to it.
            Results.Clear();
            foreach (var comparison in result.Rows)
            {
                Results.Add(new HostComparisonRow(comparison));
            }

            SummaryText = Describe(result.Summary);
            HasRun = true;
            StatusMessage = $"Compared on {Describe(matchField)}.";
        }
        catch (ArgumentException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    [RelayCommand]
    private async Task ExportAsync()
    {
        // This is also true after a run that produced no rows.
        if (Results.Count == 0)
        {
            StatusMessage = "Run the comparison first.";
            return;
        }

        var sb = new System.Text.StringBuilder();
        sb.AppendLine("Outcome,Host,Field,Baseline,File,Note");
        foreach (var row in Results)
        {
            // Rows without differences still get one line, so every host appears in the export.
            if (row.Differences.Count == 0)
            {
                sb.AppendLine(Csv(row.Outcome, row.DisplayName, "", "", "", ""));
                continue;
            }

            foreach (var difference in row.Differences)
            {
                sb.AppendLine(Csv(row.Outcome, row.DisplayName,
                    difference.Field.ToString(), difference.BaselineValue, difference.SourceValue,
                    difference.Kind.ToString()));
            }
        }

        // Encoding.UTF8.GetBytes writes no byte-order mark.
        using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
        var saved = await _dialogs.SaveFileAsync(
            Path.GetFileNameWithoutExtension(_filePath) + "-comparison.csv", stream);
        // A null path is treated as the user cancelling the save dialog.
        StatusMessage = saved is null ? "Export cancelled." : $"Exported to {Path.GetFileName(saved)}.";
    }

    [RelayCommand]
    private void Close() => _onClosed();

    /// <summary>
    /// RFC 4180 — quote a field only when it actually contains a comma, a quote, or a line
    /// break, and double any quote inside it, so values copied out of a workbook read back
    /// unchanged.
    /// </summary>
    private static string Csv(params string[] fields) =>
        string.Join(",", fields.Select(f =>
        {
            var text = f ?? "";
            // A field is quoted only when needed, and any quote inside it is doubled. a"b,c is
            // written as "a""b,c".
            return text.Contains(',') || text.Contains('"') || text.Contains('\n')
                ? "\"" + text.Replace("\"", "\"\"") + "\""
                : text;
        }));

    /// <summary>
    /// Fields without a case fall back to the enum name. Changing a label here changes both the
    /// dropdown and the lookup in Compare.
    /// </summary>
    private static string Describe(ExcelHostField field) => field switch
    {
        ExcelHostField.Hostname => "Hostname",
        ExcelHostField.Ip => "IP",
        ExcelHostField.Mac => "MAC",
        ExcelHostField.Fqdn => "FQDN",
        _ => field.ToString(),
    };

    private static string Describe(CompareSummary summary)
    {
        var parts = new List<string>
        {
            $"{summary.Differing} differing",
            $"{summary.OnlyInSource} only in the file",
            $"{summary.OnlyInBaseline} only in the baseline",
            $"{summary.Matched} agree",
        };

        // The last two counts appear only when they are non-zero.
        if (summary.RowsWithNoKey > 0)
        {
            parts.Add($"{summary.RowsWithNoKey} row(s) with no key");
        }

        if (summary.DuplicateSourceRows > 0)
        {
            parts.Add($"{summary.DuplicateSourceRows} duplicate row(s)");
        }

        return string.Join("  ·  ", parts);
    }

    private static bool IsDelimited(string path)
    {
        var extension = Path.GetExtension(path);
        return extension.Equals(".csv", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".tsv", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".txt", StringComparison.OrdinalIgnoreCase);
    }
}
