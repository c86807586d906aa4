using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Media;
using Telerik.Documents.Spreadsheet.Model;

namespace VelriLio.ReportKit.Writers;

/// <summary>
/// Writes report content into a Telerik spreadsheet Workbook.
/// </summary>
public sealed class ExcelReportWriter : IWorkbookWriter
{
    /// <summary>Excel's hard per-cell string limit; longer values are rejected or corrupt the file.</summary>
    private const int MaxCellLength = 32_767;

    /// <summary>
    /// The notice counts toward the cell limit, so a cut value keeps 32,754 characters plus these
    /// 13, for 32,767 in total.
    /// </summary>
    private const string TruncationNotice = "… [truncated]";

    /// <summary>
    /// Names are compared ignoring case because Excel treats sheet names that differ only in case
    /// as the same sheet. Only names handed out by this writer are tracked.
    /// </summary>
    private readonly HashSet<string> _usedNames = new(StringComparer.OrdinalIgnoreCase);

    public ExcelReportWriter(Workbook workbook)
    {
        Workbook = workbook;
        // Reports are write-once; keeping an undo history per written cell would only cost memory.
        workbook.History.IsEnabled = false;
    }

    public Workbook Workbook { get; }

    public IWorksheetWriter AddSheet(string name)
    {
        var sheet = Workbook.Worksheets.Add();
        sheet.Name = UniqueSheetName(name);   // dedupe/sanitize BEFORE assignment
        return new SheetWriter(sheet);
    }

    private string UniqueSheetName(string requested)
    {
        var baseName = SanitizeSheetName(requested);
        var candidate = baseName;

        // Sheet names share one 31-char limit, so suffixing " (2)", " (3)" can push past it.
        // Only truncate when a suffix is actually needed, so unique long names keep their full text.
        for (int i = 2; !_usedNames.Add(candidate); i++)
        {
            var suffix = $" ({i})";
            // Example: a colliding 31-character base name with the suffix " (2)" keeps its first
            // 27 characters. If that shortened name is also taken, the loop tries " (3)" and so
            // on.
            candidate = (baseName.Length + suffix.Length <= 31)
                ? baseName + suffix
                : baseName.Substring(0, 31 - suffix.Length) + suffix;
        }
        return candidate;
    }

    // Excel forbids : \ / ? * [ ] in sheet names and caps them at 31 chars.
    internal static string SanitizeSheetName(string name)
    {
        var safe = new string((name ?? string.Empty).Select(ch => ch switch
        {
            '*' or '?' or ':' or '/' or '\\' or '[' or ']' => '-',
            _ => ch,
        }).ToArray()).Trim();

        // A leading/trailing apostrophe in a sheet name makes Excel treat it as the quote character.
        safe = safe.Trim('\'');

        // A name that is null or is emptied by the cleaning falls back to "Sheet", and repeats
        // then become "Sheet (2)".
        if (safe.Length == 0) safe = "Sheet";
        // The trim runs again after the cut because it can leave a trailing space.
        if (safe.Length > 31) safe = safe[..31].TrimEnd();
        return safe;
    }

    private static string Fit(string value)
    {
        if (value.Length <= MaxCellLength) return value;

        var cut = MaxCellLength - TruncationNotice.Length;
        // Never split a surrogate pair at the cut.
        if (cut > 0 && char.IsHighSurrogate(value[cut - 1])) cut--;
        return string.Concat(value.AsSpan(0, cut), TruncationNotice.AsSpan());
    }

    // Writes text and lets the workbook infer numbers/dates; on parse failure the text is written
    // verbatim so the value is never lost. parsed (optional) memoizes repeated strings.
    internal static void SetText(CellSelection cell, string text, ParsedTextCache? parsed = null)
    {
        // Null text is written as an empty string, and overlong text is cut before any parsing.
        var value = Fit(text ?? string.Empty);

        // A leading formula trigger would be stored as an executable formula; such text is always
        // written literally.
        if (value.Length > 0 && value[0] is '+' or '-' or '=' or '@')
        {
            cell.SetValueAsText(value);
            return;
        }

        // A false result means the text did not parse as a value, and the code falls through to
        // the plain write below.
        if (parsed is not null && parsed.TrySet(cell, value))
            return;

        try
        {
            cell.SetValue(value);
        }
        catch (Exception ex) when (ex is ParseException or Telerik.Documents.Spreadsheet.Expressions.ExpressionException)
        {
            // Text that fails to parse still ends up in the cell as literal text.
            cell.SetValueAsText(value);
        }
    }

    private static readonly PatternFill HeaderFill = new(
        PatternType.Solid,
        new ThemableColor(Color.FromArgb(0xFF, 0xAD, 0xD8, 0xE6)),   // lightblue
        new ThemableColor(Color.FromArgb(0xFF, 0xAD, 0xD8, 0xE6)));

    // Very light blue for alternate data rows (#EBF5FB).
    private static readonly PatternFill AlternateRowFill = new(
        PatternType.Solid,
        new ThemableColor(Color.FromArgb(0xFF, 0xEB, 0xF5, 0xFB)),
        new ThemableColor(Color.FromArgb(0xFF, 0xEB, 0xF5, 0xFB)));


    /// <summary>Caches the parse result per distinct string, so repeated values are parsed once.</summary>
    internal sealed class ParsedTextCache
    {
        private readonly Worksheet _sheet;
        private readonly Dictionary<string, (ICellValue Value, CellValueFormat Format)?> _parsed =
            new(StringComparer.Ordinal);

        public ParsedTextCache(Worksheet sheet) => _sheet = sheet;

        /// <summary>True when the cached parse was applied to the cell;
        /// false when the string is literal text, which the caller writes verbatim.</summary>
        public bool TrySet(CellSelection cell, string text)
        {
            if (!_parsed.TryGetValue(text, out var entry))
            {
                try
                {
                    // The parse is always done at position 0,0, so one cached result serves every
                    // cell holding the same text.
                    CellValueFactory.Create(text, _sheet, 0, 0, CellValueFormat.GeneralFormat, out var value, out var format);
                    entry = (value, format);
                }
                catch (Exception ex) when (ex is ParseException or Telerik.Documents.Spreadsheet.Expressions.ExpressionException)
                {
                    // Failures are cached too, so text that does not parse is attempted only once
                    // through the cache.
                    entry = null;
                }
                _parsed[text] = entry;
            }

            if (entry is null) return false;

            var (cachedValue, cachedFormat) = entry.Value;
            cell.SetValue(cachedValue);

            // Only a format other than General is applied, so a General result leaves the cell's
            // existing format untouched.
            if (cachedFormat is not null && !cachedFormat.Equals(CellValueFormat.GeneralFormat))
                cell.SetFormat(cachedFormat);

            return true;
        }
    }

    private sealed class SheetWriter : IWorksheetWriter
    {
        private readonly Worksheet _sheet;
        /// <summary>
        /// This is the next free row. Every block starts here and moves it past its own rows.
        /// </summary>
        private int _row;

        public SheetWriter(Worksheet sheet) => _sheet = sheet;

        public void AddTitle(string text)
        {
            var cell = _sheet.Cells[_row, 0];
            SetText(cell, text);
            cell.SetIsBold(true);
            cell.SetFontSize(14);
            // Advancing by two leaves one blank row below the title.
            _row += 2;
        }

        public void AddKeyValues(IEnumerable<(string Key, string Value)> pairs)
        {
            foreach (var (key, value) in pairs)
            {
                var keyCell = _sheet.Cells[_row, 0];
                SetText(keyCell, key);
                keyCell.SetIsBold(true);
                SetText(_sheet.Cells[_row, 1], value);
                _row++;
            }
            // Width fitting is cosmetic, so a failure here never stops the report. An empty pairs
            // list only adds the blank row.
            try { _sheet.Columns[0, 1].AutoFitWidth(); } catch { /* disposed workbook, etc. */ }
            _row++;
        }

        public void AddNote(string text)
        {
            var cell = _sheet.Cells[_row, 0];
            SetText(cell, text);
            cell.SetIsItalic(true);
            _row += 2;
        }

        public void AddSpacer() => _row++;

        public void AddBarChart(string caption, IReadOnlyList<ChartBar> bars)
        {
            if (bars is null || bars.Count == 0) return;
            if (!string.IsNullOrWhiteSpace(caption)) AddTitle(caption);

            // Example: counts 3 and 1 give a total of 4, and the shares are 0.75 and 0.25, shown
            // as 75.0% and 25.0%.
            var total = bars.Sum(b => b.Value);

            var header = _row;
            _sheet.Cells[header, 0].SetValue("Category");
            _sheet.Cells[header, 1].SetValue("Count");
            _sheet.Cells[header, 2].SetValue("Share");
            _sheet.Cells[header, 0, header, 2].SetIsBold(true);
            _sheet.Cells[header, 0, header, 2].SetFill(HeaderFill);
            _row++;

            foreach (var bar in bars)
            {
                SetText(_sheet.Cells[_row, 0], bar.Label);
                _sheet.Cells[_row, 1].SetValue(bar.Value);
                // When the total is zero or negative, every share is written as 0 rather than
                // divided.
                _sheet.Cells[_row, 2].SetValue(total > 0 ? bar.Value / total : 0d);   // share as a fraction
                _sheet.Cells[_row, 2].SetFormat(new CellValueFormat("0.0%"));
                _row++;
            }
            try { _sheet.Columns[0, 2].AutoFitWidth(); } catch { /* noop */ }
            _row++;
        }

        public void AddKpiBand(IReadOnlyList<KpiFigure> figures)
        {
            if (figures is null || figures.Count == 0) return;
            // KPI figures reuse the label/value layout. Their ColorHex is not written.
            AddKeyValues(figures.Select(f => (f.Label, f.Value)));
        }

        public void AddTable(DataTable table, CellShading? shading = null)
        {
            // A table with no columns writes nothing and does not advance the row. A table with
            // columns but no rows still gets its header.
            if (table.Columns.Count == 0) return;

            var headerRow = _row;
            for (int c = 0; c < table.Columns.Count; c++)
            {
                var cell = _sheet.Cells[headerRow, c];
                SetText(cell, table.Columns[c].ColumnName);
                cell.SetIsBold(true);
            }
            _sheet.Cells[headerRow, 0, headerRow, table.Columns.Count - 1].SetFill(HeaderFill);
            _row++;

            // The sampling pass and the real write share one cache, so each distinct string is
            // parsed once per table.
            var parsed = new ParsedTextCache(_sheet);

            // Fit widths from DISTINCT values first, then write the real cells over the sample.
            try { FitColumnsToContent(table, firstDataRow: _row, parsed); } catch { /* noop */ }

            for (int r = 0; r < table.Rows.Count; r++)
            {
                var row = table.Rows[r];
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    SetCellValue(_sheet.Cells[_row, c], row[c], parsed);
                }
                // Odd indexes shade the 2nd, 4th and later data rows.
                if (r % 2 == 1)
                    _sheet.Cells[_row, 0, _row, table.Columns.Count - 1].SetFill(AlternateRowFill);
                _row++;
            }

            // Freezing at headerRow + 1 keeps the header row visible while scrolling.
            try { _sheet.ViewState.FreezePanes(headerRow + 1, 0); } catch { /* noop */ }
            _row++;
        }

        private void FitColumnsToContent(DataTable table, int firstDataRow, ParsedTextCache parsed)
        {
            int cols = table.Columns.Count;
            int lastRow = firstDataRow - 1;
            try
            {
                for (int c = 0; c < cols; c++)
                {
                    var seen = new HashSet<object?>();
                    int sampleRow = firstDataRow;
                    for (int r = 0; r < table.Rows.Count; r++)
                    {
                        var value = table.Rows[r][c];
                        // Example: a column of 1,000 rows holding 3 distinct values writes only 3
                        // sample cells before the fit.
                        if (seen.Add(value))
                        {
                            // lastRow records the deepest sample row across all columns, so the
                            // clear covers every column's samples.
                            lastRow = Math.Max(lastRow, sampleRow);
                            SetCellValue(_sheet.Cells[sampleRow++, c], value, parsed);
                        }
                    }
                }
                _sheet.Columns[0, cols - 1].AutoFitWidth();
            }
            finally
            {
                // ALWAYS runs, even when the fit throws: no sampling cell may be left behind.
                if (lastRow >= firstDataRow)
                    _sheet.Cells[firstDataRow, 0, lastRow, cols - 1].Clear(ClearType.All);
            }
        }

        private static void SetCellValue(CellSelection cell, object? value,
            ParsedTextCache? parsed = null)
        {
            // bool, DateTime and Enum also implement IConvertible, so their cases must come before
            // the IConvertible case or they would be turned into doubles.
            switch (value)
            {
                case null:
                case DBNull:
                    cell.SetValue(string.Empty); // clears stale content (reused sheet / overwrite)
                    break;
                case string s:
                    SetText(cell, s, parsed);
                    break;
                case bool b:
                    cell.SetValue(b);
                    break;
                case DateTime dt:
                    cell.SetValue(dt);
                    break;
                case DateTimeOffset dto:
                    // The value is shifted to local time and the offset is dropped.
                    cell.SetValue(dto.LocalDateTime);
                    break;
                case Enum e:
                    SetText(cell, e.ToString());
                    break;
                case IConvertible when value is not char:
                    try { cell.SetValue(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture)); }
                    catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
                    { SetText(cell, value.ToString() ?? string.Empty, parsed); }
                    break;
                default:
                    SetText(cell, value.ToString() ?? string.Empty, parsed);
                    break;
            }
        }
    }
}
