// Stand-in for Telerik Document Processing: reads and writes .xlsx files through ClosedXML.
using System.Diagnostics;
using ClosedXML.Excel;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Spreadsheet.Model;
using MediaColor = Telerik.Documents.Media.Color;

namespace Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;

/// <summary>
/// Carries between the workbook model and a real .xlsx file what the model holds: values, number
/// formats, bold, italic, font size and colour, solid fills, centring, thin borders, column widths
/// and hiding, merges, row groups, frozen panes, hidden sheets and the active sheet.
/// </summary>
public sealed class XlsxFormatProvider
{
    // Excel's built-in number formats that a file may name by number alone.
    private static readonly Dictionary<int, string> BuiltInFormats = new()
    {
        [1] = "0",
        [2] = "0.00",
        [3] = "#,##0",
        [4] = "#,##0.00",
        [9] = "0%",
        [10] = "0.00%",
        [11] = "0.00E+00",
        [14] = "m/d/yyyy",
        [15] = "d-mmm-yy",
        [16] = "d-mmm",
        [17] = "mmm-yy",
        [18] = "h:mm AM/PM",
        [19] = "h:mm:ss AM/PM",
        [20] = "h:mm",
        [21] = "h:mm:ss",
        [22] = "m/d/yyyy h:mm",
        [49] = "@",
    };

    public Workbook Import(Stream input)
    {
        using var book = new XLWorkbook(input);
        return Read(book);
    }

    public Workbook Import(byte[] input)
    {
        using var stream = new MemoryStream(input, writable: false);
        return Import(stream);
    }

    public void Export(Workbook workbook, Stream output) => Export(workbook, output, null);

    /// <summary>Writes the workbook; with a timeout, stops with a <see cref="TimeoutException"/> once it is spent.</summary>
    public void Export(Workbook workbook, Stream output, TimeSpan? timeout)
    {
        var clock = Stopwatch.StartNew();
        void CheckTime()
        {
            if (timeout is { } limit && clock.Elapsed > limit)
                throw new TimeoutException("The workbook export ran out of time.");
        }

        using var book = new XLWorkbook();
        foreach (var sheet in workbook.Worksheets)
        {
            CheckTime();
            WriteSheet(book.AddWorksheet(sheet.Name), sheet);
        }
        if (workbook.ActiveWorksheet is { } active && book.Worksheets.TryGetWorksheet(active.Name, out var activeSheet))
        {
            foreach (var other in book.Worksheets)
                other.TabSelected = false;
            activeSheet.SetTabActive().SetTabSelected();
        }
        CheckTime();
        book.SaveAs(output);
    }

    private static void WriteSheet(IXLWorksheet target, Worksheet sheet)
    {
        foreach (var ((row, column), data) in sheet.CellData)
        {
            var cell = target.Cell(row + 1, column + 1);
            switch (data.Value.Kind)
            {
                case CellValueKind.Number:
                    cell.Value = data.Value.Number;
                    break;
                case CellValueKind.Text:
                    cell.Value = data.Value.Text;
                    break;
                case CellValueKind.Boolean:
                    cell.Value = data.Value.Boolean;
                    break;
            }

            var style = cell.Style;
            if (!data.Format.IsGeneral)
                style.NumberFormat.Format = data.Format.FormatString;
            if (data.IsBold)
                style.Font.Bold = true;
            if (data.IsItalic)
                style.Font.Italic = true;
            if (data.FontSize is { } size)
                style.Font.FontSize = size;
            if (data.ForeColor is { } foreColor)
                style.Font.FontColor = ToXLColor(foreColor);
            if (data.Fill is { } fill)
                style.Fill.SetPatternType(XLFillPatternValues.Solid).Fill.SetBackgroundColor(ToXLColor(fill.PatternColor));
            if (data.HorizontalAlignment == RadHorizontalAlignment.Center)
                style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            if (data.LeftBorder is { } left)
                style.Border.SetLeftBorder(XLBorderStyleValues.Thin).Border.SetLeftBorderColor(ToXLColor(left.Color));
            if (data.TopBorder is { } top)
                style.Border.SetTopBorder(XLBorderStyleValues.Thin).Border.SetTopBorderColor(ToXLColor(top.Color));
            if (data.RightBorder is { } right)
                style.Border.SetRightBorder(XLBorderStyleValues.Thin).Border.SetRightBorderColor(ToXLColor(right.Color));
            if (data.BottomBorder is { } bottom)
                style.Border.SetBottomBorder(XLBorderStyleValues.Thin).Border.SetBottomBorderColor(ToXLColor(bottom.Color));
        }

        foreach (var (column, data) in sheet.ColumnData)
        {
            var targetColumn = target.Column(column + 1);
            if (data.Width is { } width)
                targetColumn.Width = width;
            if (data.IsHidden)
                targetColumn.Hide();
        }

        foreach (var range in sheet.MergedRanges)
            ToXLRange(target, range).Merge();

        foreach (var (from, to) in sheet.RowGroups)
            target.Rows(from + 1, to + 1).Group();
        target.Outline.SummaryVLocation = sheet.GroupingProperties.SummaryRowIsBelow
            ? XLOutlineSummaryVLocation.Bottom
            : XLOutlineSummaryVLocation.Top;

        if (sheet.ViewState.FrozenRows > 0 || sheet.ViewState.FrozenColumns > 0)
            target.SheetView.Freeze(sheet.ViewState.FrozenRows, sheet.ViewState.FrozenColumns);
        if (sheet.Visibility == SheetVisibility.Hidden)
            target.Visibility = XLWorksheetVisibility.Hidden;
        // The model keeps only whether a sheet is protected, so the sheet is protected with no
        // password and ClosedXML's default options, whereas Telerik's worksheet protection carries
        // a password and its options into the file.
        if (sheet.IsProtected)
            target.Protect();
    }

    /// <summary>
    /// Only what the class summary lists comes in; images, hyperlinks, comments, conditional
    /// formats and data validation in the file are dropped, while Telerik's provider reads these
    /// into its model.
    /// </summary>
    private static Workbook Read(XLWorkbook book)
    {
        var workbook = new Workbook();
        foreach (var source in book.Worksheets)
        {
            var sheet = workbook.Worksheets.Add();
            sheet.Name = source.Name;
            sheet.Visibility = source.Visibility == XLWorksheetVisibility.Visible ? SheetVisibility.Visible : SheetVisibility.Hidden;
            sheet.IsProtected = source.IsProtected;
            if (source.TabActive)
                workbook.ActiveWorksheet = sheet;

            foreach (var cell in source.CellsUsed(XLCellsUsedOptions.All))
                ReadCell(cell, sheet.GetOrAddCell(cell.Address.RowNumber - 1, cell.Address.ColumnNumber - 1));

            foreach (var column in source.Columns())
            {
                if (Math.Abs(column.Width - source.ColumnWidth) < 0.001 && !column.IsHidden)
                    continue;
                var data = sheet.GetOrAddColumn(column.ColumnNumber() - 1);
                data.Width = column.Width;
                data.IsHidden = column.IsHidden;
            }

            foreach (var range in source.MergedRanges)
            {
                sheet.MergedRanges.Add(new CellRange(
                    range.RangeAddress.FirstAddress.RowNumber - 1, range.RangeAddress.FirstAddress.ColumnNumber - 1,
                    range.RangeAddress.LastAddress.RowNumber - 1, range.RangeAddress.LastAddress.ColumnNumber - 1));
            }

            // Row groups and the summary-row position are not read back here, though WriteSheet
            // writes both; Telerik's provider imports outline grouping.
            if (source.SheetView.SplitRow > 0 || source.SheetView.SplitColumn > 0)
                sheet.ViewState.FreezePanes(source.SheetView.SplitRow, source.SheetView.SplitColumn);
        }
        return workbook;
    }

    private static void ReadCell(IXLCell cell, CellData data)
    {
        // A formula cell gives the result the file stored, or, where the file stored none, the
        // result ClosedXML computes; the formula itself is not kept.
        var value = cell.HasFormula ? cell.CachedValue : cell.Value;
        if (cell.HasFormula && value.IsBlank)
            value = Evaluate(cell);
        data.Value = value.Type switch
        {
            XLDataType.Number or XLDataType.DateTime or XLDataType.TimeSpan => CellValue.FromNumber(value.GetUnifiedNumber()),
            XLDataType.Boolean => CellValue.FromBoolean(value.GetBoolean()),
            XLDataType.Text => CellValue.FromText(value.GetText()),
            XLDataType.Error => CellValue.FromText(value.ToString()),
            _ => CellValue.Empty,
        };

        var style = cell.Style;
        var format = style.NumberFormat.Format;
        if (string.IsNullOrEmpty(format))
            BuiltInFormats.TryGetValue(style.NumberFormat.NumberFormatId, out format);
        if (!string.IsNullOrEmpty(format))
            data.Format = new CellValueFormat(format);

        data.IsBold = style.Font.Bold;
        data.IsItalic = style.Font.Italic;
        if (Math.Abs(style.Font.FontSize - 11) > 0.001)
            data.FontSize = style.Font.FontSize;
        data.ForeColor = FromXLColor(style.Font.FontColor);
        if (style.Fill.PatternType == XLFillPatternValues.Solid && FromXLColor(style.Fill.BackgroundColor) is { } fillColor)
            data.Fill = PatternFill.CreateSolidFill(fillColor);
        if (style.Alignment.Horizontal == XLAlignmentHorizontalValues.Center)
            data.HorizontalAlignment = RadHorizontalAlignment.Center;

        var border = style.Border;
        data.LeftBorder = FromXLBorder(border.LeftBorder, border.LeftBorderColor);
        data.TopBorder = FromXLBorder(border.TopBorder, border.TopBorderColor);
        data.RightBorder = FromXLBorder(border.RightBorder, border.RightBorderColor);
        data.BottomBorder = FromXLBorder(border.BottomBorder, border.BottomBorderColor);
    }

    private static XLCellValue Evaluate(IXLCell cell)
    {
        try
        {
            cell.InvalidateFormula();
            return cell.Value;
        }
        catch (Exception)
        {
            // A formula ClosedXML cannot compute leaves the cell empty, as it was stored.
            return Blank.Value;
        }
    }

    // Any drawn border comes in as a thin one, the only style the model has; black where its
    // colour is a theme or automatic colour.
    private static CellBorder? FromXLBorder(XLBorderStyleValues style, XLColor color) =>
        style == XLBorderStyleValues.None
            ? null
            : new CellBorder(CellBorderStyle.Thin, FromXLColor(color) ?? new ThemableColor(MediaColor.FromRgb(0, 0, 0)));

    // Only plain RGB colours come in; theme and indexed colours are left at their defaults.
    private static ThemableColor? FromXLColor(XLColor color)
    {
        if (color.ColorType != XLColorType.Color)
            return null;
        var c = color.Color;
        return new ThemableColor(MediaColor.FromArgb(c.A, c.R, c.G, c.B));
    }

    private static XLColor ToXLColor(ThemableColor color) =>
        XLColor.FromArgb(color.Color.A, color.Color.R, color.Color.G, color.Color.B);

    private static IXLRange ToXLRange(IXLWorksheet sheet, CellRange range) =>
        sheet.Range(range.FromIndex.RowIndex + 1, range.FromIndex.ColumnIndex + 1, range.ToIndex.RowIndex + 1, range.ToIndex.ColumnIndex + 1);
}
