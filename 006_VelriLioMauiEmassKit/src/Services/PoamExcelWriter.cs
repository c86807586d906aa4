/*
 * Builds a POA&M workbook in memory and hands it back as a rewound xlsx stream. WriteAsync runs
 * Build on a worker thread, and Build resolves the template's export keys into one getter pair per
 * column before writing any cells. Build then writes the banner, a bold gray header row, one data
 * row per milestone of each item, thin borders over the header and data region, and the reference
 * sheet. Every data cell goes through SetText, and empty values leave their cell unset.
 */
using System.IO;
using VelriLio.Maui.EmassKit.Models;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// The Excel exporter — mirrors PS <c>Export-PoamToXlsx</c>. Writes the
/// banner block, a header row using the template's header text per column,
/// one data row per milestone, and the reference sheet.
/// </summary>
public static class PoamExcelWriter
{
    /// <summary>The banner block written above the header row.</summary>
    public sealed record BannerInfo(
        string ClassificationMark = "***** CONTROLLED UNCLASSIFIED INFORMATION *****",
        string? DateExported = null,
        string? ExportedBy = null,
        string? DodComponent = null,
        string? SystemName = null,
        string? DodItRegistration = null,
        string? SystemType = null,
        string? PocName = null,
        string? PocPhone = null,
        string? PocEmail = null,
        string? OmbProjectId = null,
        string? SecurityCosts = null);

    /// <summary>
    /// Exactly one getter is set per column: ItemGet for item-level columns, MilestoneGet for
    /// milestone columns, and the data loop picks a getter by which one is non-null.
    /// </summary>
    private sealed record ResolvedColumn(
        string Header,
        Func<PoamItem, string?>? ItemGet,
        Func<PoamMilestone, string?>? MilestoneGet)
    {
        public static ResolvedColumn ForItem(string header, PoamColumnMap.PoamColumn column)
            => new(header, column.Get, null);

        public static ResolvedColumn ForMilestone(PoamColumnMap.MilestoneColumn column)
            => new(column.Header, null, column.Get);
    }

    /// <summary>
    /// DataRowStart must stay HeaderRowIndex + 1 so the first data row sits directly under the
    /// header; the border range also starts at HeaderRowIndex.
    /// </summary>
    private const int HeaderRowIndex = 6;            // Telerik uses zero-indexed rows.
    private const int DataRowStart = 7;

    private static readonly ThemableColor Green = Color(0, 128, 0);
    private static readonly ThemableColor LightGray = Color(211, 211, 211);
    private static readonly ThemableColor White = Color(255, 255, 255);
    private static readonly ThemableColor Black = Color(0, 0, 0);

    /// <summary>
    /// Alpha 0xFF makes every colour fully opaque.
    /// </summary>
    private static ThemableColor Color(byte r, byte g, byte b)
        => new(Telerik.Documents.Media.Color.FromArgb(0xFF, r, g, b));

    public static Task<MemoryStream> WriteAsync(
        IReadOnlyList<PoamItem> items,
        PoamTemplate template,
        BannerInfo? banner = null,
        CancellationToken ct = default)
        => Task.Run(() =>
        {
            // A null banner becomes one carrying only the classification mark, the same value as
            // the record's default.
            Workbook workbook = Build(items, template, banner ?? new("***** CONTROLLED UNCLASSIFIED INFORMATION *****"), ct);
            MemoryStream stream = new MemoryStream();
            XlsxFormatProvider provider = new XlsxFormatProvider();
            provider.Export(workbook, stream);
            // The stream is rewound so the caller reads from the first byte; the caller owns and
            // disposes it.
            stream.Position = 0;
            return stream;
        }, ct);

    private static Workbook Build(
        IReadOnlyList<PoamItem> items,
        PoamTemplate template,
        BannerInfo banner,
        CancellationToken ct)
    {
        // Unknown falls back to Navy, and definition.Template then carries Navy through to the
        // reference sheet as well.
        PoamColumnMap.PoamTemplateDefinition definition = PoamColumnMap.TemplateFor(template == PoamTemplate.Unknown ? PoamTemplate.Navy : template);

        // Resolve export keys + getter pair per column once.
        List<ResolvedColumn> cols = new List<ResolvedColumn>();
        foreach (string key in definition.ExportColumns)
        {
            // The "@Milestones" key expands in place to every milestone column, in
            // MilestoneColumns order.
            if (key == "@Milestones")
            {
                foreach (PoamColumnMap.MilestoneColumn mc in PoamColumnMap.MilestoneColumns)
                {
                    cols.Add(ResolvedColumn.ForMilestone(mc));
                }
                continue;
            }
            // First throws if an export key has no matching column, so the definition and the
            // column list must agree.
            PoamColumnMap.PoamColumn column = PoamColumnMap.Columns.First(c => c.Key == key);
            cols.Add(ResolvedColumn.ForItem(PoamColumnMap.HeaderFor(definition, key), column));
        }

        Workbook workbook = new Workbook();
        Worksheet sheet = workbook.Worksheets.Add();
        sheet.Name = "POA&M";

        // Column 0 holds the item Id, so resolved columns occupy 1..Count; with 10 columns the
        // last index is 10.
        int lastColumn = cols.Count;
        WriteBanner(sheet, banner, lastColumn);

        // Header row.
        for (int i = 0; i < cols.Count; i++)
        {
            // The i + 1 offset keeps the header aligned with the data cells and leaves column 0 of
            // the header row blank.
            CellSelection cell = sheet.Cells[HeaderRowIndex, i + 1];
            cell.SetValue(cols[i].Header);
            cell.SetIsBold(true);
            cell.SetFill(PatternFill.CreateSolidFill(LightGray));
        }

        // Data rows (one per milestone; second-or-later milestone rows leave
        // item-level columns blank, matching ImportExcel's plain Export-Excel).
        int dataRow = DataRowStart;
        foreach (PoamItem item in items)
        {
            ct.ThrowIfCancellationRequested();
            // An item without milestones still gets one row, with milestone null so its milestone
            // columns stay empty; an item with 3 milestones takes 3 rows.
            int milestoneCount = Math.Max(item.Milestones.Count, 1);
            for (int mi = 0; mi < milestoneCount; mi++)
            {
                PoamMilestone? milestone = mi < item.Milestones.Count ? item.Milestones[mi] : null;
                bool isFirst = mi == 0;
                if (isFirst && !string.IsNullOrEmpty(item.Id))
                {
                    SetText(sheet, dataRow, 0, item.Id);
                }
                for (int i = 0; i < cols.Count; i++)
                {
                    ResolvedColumn col = cols[i];
                    // Milestone columns read the row's milestone on every row; item columns are
                    // read only when isFirst, so a third-milestone row carries only milestone
                    // values.
                    string? val = col.MilestoneGet != null ? (milestone != null ? col.MilestoneGet(milestone) : null)
                               : isFirst ? col.ItemGet!(item)
                               : null;
                    if (!string.IsNullOrEmpty(val))
                    {
                        SetText(sheet, dataRow, i + 1, val);
                    }
                }
                dataRow++;
            }
        }

        // Gridlines over the header and data region.
        int lastDataRow = Math.Max(dataRow - 1, HeaderRowIndex);
        CellBorder border = new CellBorder(CellBorderStyle.Thin, Black);
        // With no items, lastDataRow equals HeaderRowIndex, so only the header row gets borders.
        sheet.Cells[HeaderRowIndex, 0, lastDataRow, lastColumn].SetBorders(new CellBorders(border, border, border, border, border, border, null, null));

        WriteReferenceSheet(workbook, definition.Template);
        return workbook;
    }

    /// <summary>
    /// Writes a string as text, truncating it near Excel's 32,767-character
    /// cell limit, and normalises line separators to CRLF.
    /// </summary>
    private static void SetText(Worksheet sheet, int row, int column, string value)
    {
        // Line endings are normalised before the length check, so any added CR characters count
        // toward the limit.
        value = value.ReplaceLineEndings("\r\n");
        if (value.Length > 32_764)
        {
            // A 40,000-character value keeps its first 32,675 characters, trimmed, followed by the
            // truncation marker.
            value = value[..Math.Min(32_675, value.Length)].Trim() + "***OUTPUT EXCEEDED 32,767 CHARACTER LIMIT OF EXCEL AND HAD BEEN TRUNCATED***";
        }
        sheet.Cells[row, column].SetValueAsText(value);
    }

    /// <summary>
    /// DodComponent maps to CcSaFa, SystemName to SystemProject and DodItRegistration to
    /// DowItRegistration; the other fields pass through by name.
    /// </summary>
    private static void WriteBanner(Worksheet sheet, BannerInfo banner, int lastColumn)
        => PoamWorkbookLayout.WriteInfoBlock(sheet, new PoamWorkbookLayout.InfoBlockValues(
            ClassificationMark: banner.ClassificationMark,
            DateExported: banner.DateExported,
            ExportedBy: banner.ExportedBy,
            CcSaFa: banner.DodComponent,
            SystemProject: banner.SystemName,
            DowItRegistration: banner.DodItRegistration,
            SystemType: banner.SystemType,
            PocName: banner.PocName,
            PocPhone: banner.PocPhone,
            PocEmail: banner.PocEmail,
            OmbProjectId: banner.OmbProjectId,
            SecurityCosts: banner.SecurityCosts), lastColumn);

    /// <summary>
    /// The layout only distinguishes Navy from every other template.
    /// </summary>
    private static void WriteReferenceSheet(Workbook workbook, PoamTemplate template)
        => PoamWorkbookLayout.WriteReferenceSheet(workbook, template == PoamTemplate.Navy);
}
