using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using VelriLio.Maui.DataGridKit.Selection;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Media;
using Color = Telerik.Documents.Media.Color;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using Telerik.Maui.Data;

namespace VelriLio.Maui.DataGridKit.Commands;

/// <summary>
/// Exports a bound <see cref="RadDataGrid"/> to .xlsx with Telerik's spreadsheet
/// library (no office installation required, cross-platform). Grouped data is
/// written as group header rows with record rows under them.
/// </summary>
/// <remarks>
/// DataRowView records are read by column ordinal; other records are read
/// with <see cref="GridCellReader"/>.
/// </remarks>
public static class TelerikSpreadProcessingExporter
{
    /// <summary>
    /// Above this many written rows, per-cell Excel auto-fit costs more than
    /// the export itself, so columns get a fixed width from their header instead.
    /// </summary>
    private const int AutoFitRowLimit = 2000;

    // Per-thread memo for the record write: the visible columns' property
    // names and the DataRowView ordinals are resolved once per export rather
    // than per row, and invalidated by comparing references.
    [ThreadStatic] private static List<DataGridColumn>? _cachedColumns;
    [ThreadStatic] private static string[]? _cachedPropNames;
    [ThreadStatic] private static DataTable? _cachedTable;
    [ThreadStatic] private static string[]? _cachedOrdinalNames;
    [ThreadStatic] private static int[]? _cachedOrdinals;
    // Per-cell limit for .xlsx; longer values are split across stacked rows.
    private const int ExcelMaxCellChars = 32767;
    private const string ContinuationNote = " […continued in next row]";

    // Styling: pastel blue header band, light blue alternating record rows,
    // and a distinct fill for group label rows so the hierarchy reads at a
    // glance (all static, immutable).
    private static readonly PatternFill HeaderFill = new(PatternType.Solid,
        new ThemableColor(Color.FromArgb(255, 173, 216, 230)),
        new ThemableColor(Color.FromArgb(255, 173, 216, 230)));

    private static readonly PatternFill AlternateRowFill = new(PatternType.Solid,
        new ThemableColor(Color.FromArgb(255, 235, 245, 251)),
        new ThemableColor(Color.FromArgb(255, 235, 245, 251)));

    private static readonly PatternFill GroupHeaderFill = new(PatternType.Solid,
        new ThemableColor(Color.FromArgb(255, 214, 228, 240)),
        new ThemableColor(Color.FromArgb(255, 214, 228, 240)));

    /// <summary>
    /// Test seam: a stub IFileSaver so no native save dialog is opened.
    /// Null uses FileSaver.Default.
    /// </summary>
    public static CommunityToolkit.Maui.Storage.IFileSaver? FileSaverOverride { get; set; }

    public static async Task RunAsync(RadDataGrid grid, string suggestedFileName, CancellationToken ct = default)
    {
        if (grid is null) throw new ArgumentNullException(nameof(grid));
        if (string.IsNullOrWhiteSpace(suggestedFileName))
            suggestedFileName = "export.xlsx";
        // The extension check ignores case, so "Report.XLSX" is kept as it is.
        if (!suggestedFileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            suggestedFileName += ".xlsx";

        var about = GridExportInfo.GetLines(grid);
        // The info lines are read before the work moves to a pool thread.
        var workbook = await Task.Run(() =>
        {
            var wb = BuildWorkbook(grid, ct);
            if (about is { Count: > 0 })
                AddAboutSheet(wb, about);
            return wb;
        }, ct).ConfigureAwait(false);
        // The token passed to Task.Run only stops the task from starting, so cancellation is
        // checked again once the build completes.
        ct.ThrowIfCancellationRequested();

        // Build the xlsx off the UI thread; FileSaver.Default.SaveAsync then
        // shows the OS save sheet, which MUST run on the main thread.
        var xlsxStream = await Task.Run(() =>
        {
            var stream = new MemoryStream();
            new XlsxFormatProvider().Export(workbook, stream, null);
            // The stream is rewound so the saver reads the file from its first byte.
            stream.Position = 0;
            return stream;
        }, ct).ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();

        var saver = FileSaverOverride ?? FileSaver.Default;
        // The save call is started on the main thread, where the OS save sheet has to be shown.
        var result = await MainThread.InvokeOnMainThreadAsync(
            () => saver.SaveAsync(suggestedFileName, xlsxStream, ct)).ConfigureAwait(false);
        if (result.Exception is { } error and not OperationCanceledException)
            throw error;
    }

    private static Workbook BuildWorkbook(RadDataGrid grid, CancellationToken ct)
    {
        var workbook = new Workbook();
        var sheet = workbook.Worksheets.Add();

        // A column with neither header text nor a property name is dropped, so it never takes a
        // sheet column.
        var visibleColumns = grid.Columns
            .Where(c => c.IsVisible
                && c.AutomationId != "ExcludeFromExport"
                && (!string.IsNullOrWhiteSpace(c.HeaderText) || !string.IsNullOrWhiteSpace(GridCellReader.GetPropertyName(c))))
            .ToList();

        // Zero-based rows: row 0 = headers, record content from row 1.
        for (var i = 0; i < visibleColumns.Count; i++)
        {
            var col = visibleColumns[i];
            // A header falls back to the property name, then to a 1-based "Column n" label.
            var header = string.IsNullOrWhiteSpace(col.HeaderText)
                ? GridCellReader.GetPropertyName(col) ?? $"Column {i + 1}"
                : col.HeaderText;
            var headerCell = sheet.Cells[0, i];
            SetStringValue(headerCell, header);
            headerCell.SetIsBold(true);
        }

        if (visibleColumns.Count > 0)
            sheet.Cells[0, 0, 0, visibleColumns.Count - 1].SetFill(HeaderFill);

        var rowIndex = 1;
        var grouped = false;
        // If the group count cannot be read, the grid is exported as ungrouped.
        try { grouped = Selection.GridDataViewReader.GetTopLevelGroupCount(grid) > 0; }
        catch { }

        if (grouped)
        {
            // Group header rows sit above their records.
            try { sheet.GroupingProperties.SummaryRowIsBelow = false; } catch { }
            // Read the grid's data view; an unavailable view exports no rows.
            IEnumerable? rootItems = null;
            try { rootItems = grid.GetDataView()?.Items; }
            catch { }
            WriteGrouped(sheet, rootItems, visibleColumns, ref rowIndex, ct);
        }
        else
        {
            // Prefer the data view's order; fall back to the items source.
            var leaves = Selection.GridDataViewReader.TryGetDataViewLeaves(grid)
                ?? Selection.GridDataViewReader.EnumerateLeafItems(grid.ItemsSource as System.Collections.IEnumerable).ToList();
            var writtenLeaves = 0;
            foreach (var item in leaves)
            {
                ct.ThrowIfCancellationRequested();
                // A null leaf still takes a blank row and counts toward banding, so the
                // alternating pattern stays aligned with the grid's rows.
                if (item is null) { rowIndex++; writtenLeaves++; continue; }
                var wrote = WriteRecord(sheet, rowIndex, item, visibleColumns);
                // Banding follows the record count, not the sheet row, so a record split over
                // several rows is shaded as one block.
                if (writtenLeaves % 2 == 1 && visibleColumns.Count > 0)
                    sheet.Cells[rowIndex, 0, rowIndex + wrote - 1, visibleColumns.Count - 1].SetFill(AlternateRowFill);
                rowIndex += wrote;
                writtenLeaves++;
            }
        }

        // Auto-fit only for reasonable grids; large exports get a fixed
        // width per column instead.
        if (visibleColumns.Count > 0)
            ApplyColumnWidths(sheet, visibleColumns, rowIndex - 1);

        return workbook;
    }

    /// <summary>
    /// The "About" worksheet fed from <see cref="GridExportInfo"/>: added
    /// after the data sheet as labelled Field/Value pairs, styled like the
    /// data sheet's header band. The data sheet stays active.
    /// </summary>
    private static void AddAboutSheet(Workbook workbook,
        IReadOnlyList<KeyValuePair<string, string>> lines)
    {
        try
        {
            var dataSheet = workbook.Worksheets[0];

            var about = workbook.Worksheets.Add();
            about.Name = "About";

            SetStringValue(about.Cells[0, 0], "Field");
            SetStringValue(about.Cells[0, 1], "Value");
            about.Cells[0, 0, 0, 1].SetIsBold(true);
            about.Cells[0, 0, 0, 1].SetFill(HeaderFill);

            for (var i = 0; i < lines.Count; i++)
            {
                SetStringValue(about.Cells[i + 1, 0], lines[i].Key);
                SetStringValue(about.Cells[i + 1, 1], lines[i].Value);
            }

            // This runs only with at least one line (RunAsync checks Count > 0), so the range
            // covers rows 1 through Count.
            about.Cells[1, 0, lines.Count, 0].SetIsBold(true);
            try { about.Columns[0, 1].AutoFitWidth(); } catch { }

            // Adding the About sheet must not leave it in front; the data sheet is reselected.
            workbook.ActiveWorksheet = dataSheet;
        }
        catch
        {
            // About info is nice-to-have; never fail the export over it.
        }
    }

    /// <summary>
    /// Auto-fits the columns for up to <see cref="AutoFitRowLimit"/> rows;
    /// beyond that each column gets a fixed width derived from its header's
    /// length (computed once per column, not per cell).
    /// </summary>
    private static void ApplyColumnWidths(Worksheet sheet, List<DataGridColumn> visibleColumns, int dataRows)
    {
        try
        {
            if (dataRows <= AutoFitRowLimit)
            {
                sheet.Columns[0, visibleColumns.Count - 1].AutoFitWidth();
                return;
            }

            for (var ci = 0; ci < visibleColumns.Count; ci++)
            {
                var col = visibleColumns[ci];
                var headerText = col.HeaderText ?? GridCellReader.GetPropertyName(col) ?? string.Empty;
                // The header length drives a clamped width. "Amount" gives 6 * 7 + 24 = 66; a
                // 2-character header gives 38, which is raised to 64; anything over 39 characters
                // is capped at 300.
                var widthChars = Math.Clamp(headerText.Length * 7d + 24d, 64d, 300d);
                sheet.Columns[ci].SetWidth(new ColumnWidth(widthChars, true));
            }
        }
        catch
        {
            // Auto-fit is cosmetic; never fail the export over it.
        }
    }

    // ---- Grouped layout -------------------------------------------------

    private static void WriteGrouped(Worksheet sheet, IEnumerable? items, List<DataGridColumn> visibleColumns, ref int rowIndex, CancellationToken ct)
    {
        if (items is null) return;
        foreach (var item in items)
        {
            ct.ThrowIfCancellationRequested();
            if (item is null) continue;
            if (item is IDataGroup group)
            {
                var key = GetGroupKey(group);
                // The count includes leaves of nested subgroups, so an outer group's label shows
                // its total record count.
                var childCount = GridDataViewReader.EnumerateLeafItems(group.ChildItems).Count();

                // Group lead row: key + count, shaded as a group band.
                var label = $"{key} ({childCount})";
                var headerCell = sheet.Cells[rowIndex, 0];
                SetStringValue(headerCell, label);
                headerCell.SetIsBold(true);
                if (visibleColumns.Count > 0)
                    sheet.Cells[rowIndex, 0, rowIndex, visibleColumns.Count - 1].SetFill(GroupHeaderFill);
                rowIndex++;

                var leafStart = rowIndex;
                // Recursion leaves rowIndex past the group's last written row, so nested groups
                // become nested outline levels.
                WriteGrouped(sheet, group.ChildItems, visibleColumns, ref rowIndex, ct);
                var leafEnd = rowIndex - 1;
                // A group with no written rows gets no outline, because an empty row range would
                // be inverted.
                if (leafEnd >= leafStart)
                {
                    // Outline the child rows under this group so the band is
                    // collapsible; never fail the export over it.
                    try { sheet.Rows[leafStart, leafEnd].Group(); }
                    catch { }
                }
            }
            else
            {
                rowIndex += WriteRecord(sheet, rowIndex, item, visibleColumns);
            }
        }
    }

    // Writes one record and returns the number of sheet rows it used (more
    // than one when long text is split across stacked rows).
    private static int WriteRecord(Worksheet sheet, int rowIndex, object item, List<DataGridColumn> visibleColumns)
    {
        var itemType = item.GetType();

        // When a column's value spans multiple Excel rows (long text split into
        // stacked rows), the record occupies that many rows. rowSpan is the max
        // split count across all columns for this record.
        var rowSpan = 1;

        // Resolve the visible columns' property names and DataRowView ordinals
        // once per export (not per row).
        var propNames = PropertyNamesFor(visibleColumns);
        // propNames is the cached array, so the ordinal memo's reference check matches on every
        // row of the same table. A different table forces a new lookup.
        int[]? ordinals = item is DataRowView rowView ? OrdinalsFor(rowView, propNames) : null;
        for (var i = 0; i < visibleColumns.Count; i++)
        {
            var propName = propNames[i];
            // A column with no property name is left blank in every record row.
            if (string.IsNullOrEmpty(propName))
                continue;

            // DataRowView rows are read by ordinal; other items go through
            // GridCellReader, which resolves nested property paths.
            object? value;
            if (ordinals is not null)
                value = ordinals[i] >= 0 ? ((DataRowView)item)[ordinals[i]] : null;
            else
                value = GridCellReader.GetCellValue(item, itemType, propName);

            // Excel cells cap at 32,767 chars; split oversized text across stacked rows.
            if (value is string s && s.Length > ExcelMaxCellChars)
            {
                // Only this column spills into the extra rows. The record's other cells stay on
                // its first row, and the caller advances by the largest segment count.
                var segments = SplitForExcel(s);
                for (var si = 0; si < segments.Length; si++)
                    SetStringValue(sheet.Cells[rowIndex + si, i], segments[si]);
                if (segments.Length > rowSpan)
                    rowSpan = segments.Length;
            }
            else
            {
                SetCellValue(sheet.Cells[rowIndex, i], value);
            }
        }
        return rowSpan;
    }

    /// <summary>
    /// Property names of the visible columns, recomputed only when a new
    /// visible-column list is passed.
    /// </summary>
    private static string[] PropertyNamesFor(List<DataGridColumn> visibleColumns)
    {
        // The memo is keyed on the list reference. BuildWorkbook builds a new list on each export,
        // so every export recomputes the names once, and every later row reuses them.
        if (ReferenceEquals(_cachedColumns, visibleColumns) && _cachedPropNames is { } cachedNames)
            return cachedNames;

        var names = new string[visibleColumns.Count];
        for (var i = 0; i < visibleColumns.Count; i++)
            names[i] = GridCellReader.GetPropertyName(visibleColumns[i])!;

        _cachedColumns = visibleColumns;
        _cachedPropNames = names;
        return names;
    }

    /// <summary>
    /// Column ordinal per property name on the row's table (-1 where a column
    /// isn't on it), memoized per (property names, table) so each cell reads
    /// rv[ordinal] with no per-cell name lookup.
    /// </summary>
    private static int[]? OrdinalsFor(DataRowView row, string[] propNames)
    {
        var table = row.Row.Table;
        if (ReferenceEquals(_cachedTable, table) && ReferenceEquals(_cachedOrdinalNames, propNames)
            && _cachedOrdinals is { } cachedOrdinals
            && cachedOrdinals.Length == propNames.Length)
            return cachedOrdinals;

        var ordinals = new int[propNames.Length];
        for (var i = 0; i < propNames.Length; i++)
        {
            var name = propNames[i];
            ordinals[i] = !string.IsNullOrEmpty(name) && table.Columns.Contains(name)
                ? table.Columns[name]!.Ordinal
                : -1;
        }

        _cachedTable = table;
        _cachedOrdinalNames = propNames;
        _cachedOrdinals = ordinals;
        return ordinals;
    }

    /// <summary>Best-effort key object from an IDataGroup.</summary>
    private static object? GetGroupKey(object group)
    {
        var t = group.GetType();
        var p = t.GetProperty("Key");
        return p?.GetValue(group);
    }

    /// <summary>
    /// Writes a typed value into a cell: numerics/dates/bools as real values so
    /// they sort and right-align, everything else as text.
    /// </summary>
    private static void SetCellValue(CellSelection cell, object? value)
    {
        switch (value)
        {
            case null:
            case DBNull:
                return;
            case string s:
                SetStringValue(cell, s);
                return;
            case bool b:
                cell.SetValue(b);
                return;
            case DateTime dt:
                cell.SetValue(dt);
                return;
            case DateTimeOffset dto:
                // The offset is converted to local time before writing, and the offset itself is
                // not kept in the cell.
                cell.SetValue(dto.LocalDateTime);
                return;
            // Enums are caught here before the IConvertible branch, so they are written as their
            // names rather than as numbers.
            case Enum e:
                SetStringValue(cell, e.ToString());
                return;
        }

        if (value is IConvertible conv)
        {
            // Numeric values are written as doubles; anything that cannot be
            // converted falls through to text.
            try
            {
                cell.SetValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                return;
            }
            catch
            {
                // fall through to text
            }
        }

        SetStringValue(cell, value.ToString() ?? string.Empty);
    }

    /// <summary>Explicit text typing so tracking numbers / phone numbers never coerce.</summary>
    private static void SetStringValue(CellSelection cell, string text)
    {
        // Text typing keeps values such as leading-zero codes from being reinterpreted as numbers.
        cell.SetValueAsText(text ?? string.Empty);
    }

    /// <summary>Splits text into chunks ≤ 32,767 chars; all but the last segment end with a continuation note.</summary>
    private static string[] SplitForExcel(string text)
    {
        var noteLength = ContinuationNote.Length;
        var maxChunk = ExcelMaxCellChars - noteLength;
        // Ceiling division. ContinuationNote is 25 characters, so maxChunk is 32,742; a
        // 70,000-character string gives (70000 + 32741) / 32742 = 3 segments of 32,742, 32,742 and
        // 4,516 characters.
        var segmentCount = (text.Length + maxChunk - 1) / maxChunk;
        var segments = new string[segmentCount];
        for (var segment = 0; segment < segmentCount; segment++)
        {
            var offset = segment * maxChunk;
            var length = Math.Min(maxChunk, text.Length - offset);
            var chunk = text.Substring(offset, length);
            // Only non-final segments carry the note, so each cell stays at or under 32,767
            // characters (32,742 + 25).
            segments[segment] = segment < segmentCount - 1 ? chunk + ContinuationNote : chunk;
        }
        return segments;
    }
}
