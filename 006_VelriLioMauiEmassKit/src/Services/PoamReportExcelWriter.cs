using VelriLio.Maui.EmassKit.Models;
using Telerik.Documents.Common.Model;
using Telerik.Documents.Media;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Generates the eMASS POA&amp;M report workbook using the Telerik Spreadsheet API.
///
/// Sheet layout:
/// Rows above the header - Info block written by PoamWorkbookLayout.WriteInfoBlock.
/// Row  6    - Column header row (bold).
/// Rows 7+   - One row per eMASS item.
/// Column A is left empty and hidden; the grid starts at column B.
///
/// "Date Identified" is present as a column that is always blank.
///
/// Navy template adds three columns relative to the others: "Predisposing Conditions"
/// (after Mitigations), "Threat Description" (after Relevance of Threat) and
/// "Resulting Residual Risk after Proposed Mitigations" (after Residual Risk Level).
///
/// The Reference sheet is populated by
/// PoamWorkbookLayout.WriteReferenceSheet at the end of Build.
/// </summary>
public static class PoamReportExcelWriter
{
    private static readonly ThemableColor Green = Color(0, 128, 0);
    private static readonly ThemableColor LightGray = Color(0xD3, 0xD3, 0xD3);
    private static readonly ThemableColor White = Color(0xFF, 0xFF, 0xFF);
    private static readonly ThemableColor Black = Color(0x00, 0x00, 0x00);

    /// <summary>
    /// Telerik cell indices are zero-based, so index 6 is the seventh worksheet row and data starts
    /// on the row directly below it.
    /// </summary>
    private const int HeaderRowIndex = 6;
    private const int DataRowStart = 7;
    /// <summary>
    /// Index 1 is column B; column A stays empty and is hidden at the end of Build.
    /// </summary>
    private const int FirstColumn = 1;
    /// <summary>
    /// Cell text longer than this is cut to 32,675 characters, trimmed, and given a 76-character
    /// notice, so the result is at most 32,751 characters and stays under Excel's 32,767 cell
    /// maximum.
    /// </summary>
    private const int ExcelCellLimit = 32764;

    /// <summary>
    /// Alpha is fixed at 255, so every colour built here is fully opaque.
    /// </summary>
    private static ThemableColor Color(byte r, byte g, byte b)
        => new ThemableColor(Telerik.Documents.Media.Color.FromArgb(255, r, g, b));

    /// <summary>
    /// Returns the column schema in eMASS-import order.
    /// "Date Identified" and "Actual Cost" are always blank-filled.
    /// Template controls a handful of column-name and ordering
    /// variations across Navy / Army / Army with Financials.
    /// Each entry: (columnHeader, itemExtractor).
    /// </summary>
    private static List<(string Header, Func<PoamReportItem, string?> Get)> ColumnsFor(string template)
    {
        // Templates are matched by exact, case-sensitive string. Any value other than "Navy" or
        // "Army with Financials" gets the plain Army headers with no extra columns.
        bool isNavy = template == "Navy";

        // Column order here is the import order. The position of each header decides the column it
        // lands in, so inserting or moving an entry shifts every column after it.
        var columns = new List<(string Header, Func<PoamReportItem, string?> Get)>
        {
            ("POA&M Item ID",                            i => i.PoamItemId),
            ("POA&M Status",                             i => i.PoamStatus),
            ("Summary",                                  i => i.Summary),
            ("Vulnerability Description",                i => i.ControlVulnerabilityDescription),
            ( isNavy || template == "Army with Financials" ? "Controls / APs" : "Security Control Number (NC/NA controls only)",
                                                         i => i.ControlsAps),
            ("Security Checks",                          i => i.SecurityChecks),
            ("Date Identified",                          _ => string.Empty),
            ("POA&M Scheduled Completion Date",          i => i.ScheduledCompletionDate),
            ("POA&M Requested Risk Accepted Expiration Date", i => i.RiskAcceptExpirationDate),
            ("POA&M Completion Date",                    i => i.CompletionDate),
            ("Milestone ID",                             i => i.MilestoneId),
            ("Milestone Status",                         i => i.MilestoneStatus),
            ("Milestone Description",                    i => i.MilestoneDescription),
            ("Milestone Status Comments",                i => i.MilestoneStatusComments),
            ("Milestone Scheduled Completion Date",      i => i.MilestoneScheduledCompletionDate),
            ("Milestone Completion Date",                i => i.MilestoneCompletionDate),
            ("Identification Source",                    i => i.IdentificationSource),
            ("Identification Source Details",            i => i.IdentificationSourceDetails),
            ("Office/Org",                               i => i.OfficeOrg),
            ("Comments",                                 i => i.Comments),
            ("Raw Severity",                             i => i.RawSeverity),
            ("Devices Affected",                         i => i.DevicesAffected),
            ( isNavy
                ? "Mitigations (in-house and in conjunction with the Navy CSSP)"
                : "Mitigations",
              i => i.Mitigations),
        };

        // Navy adds Predisposing Conditions here, directly after Mitigations, which moves every
        // later column one place to the right.
        if (isNavy)
            columns.Add(("Predisposing Conditions",      i => i.PredisposingConditions));

        columns.Add(("Severity",                         i => i.Severity));
        columns.Add(("Relevance of Threat",              i => i.RelevanceOfThreat));

        // Navy adds Threat Description directly after Relevance of Threat.
        if (isNavy)
            columns.Add(("Threat Description",           i => i.ThreatDescription));

        columns.Add(("Likelihood",                       i => i.Likelihood));
        columns.Add(("Impact",                           i => i.Impact));
        columns.Add(("Impact Description",               i => i.ImpactDescription));
        columns.Add(("Residual Risk Level",              i => i.ResidualRiskLevel));

        // Navy adds the extra residual-risk column after Residual Risk Level, so Recommendations
        // and the columns after it sit three places further right than in the Army templates.
        if (isNavy)
            columns.Add(("Resulting Residual Risk after Proposed Mitigations", i => i.ResultingResidualRisk));

        // Actual Cost is always blank; only the header is written.
        columns.Add(("Recommendations",                  i => i.Recommendations));
        columns.Add(("Resources",                        i => i.ResourcesRequired));
        // This column must stay last for Navy and Army, because the financial columns below are
        // appended directly after it.
        columns.Add(("Actual Cost",                      _ => string.Empty));

        // Army with Financials template appends 11 blank-filled financial /
        // funded-resource columns after Actual Cost, in this exact order.
        // Two header names carry an embedded \r\n — keep them as they are.
        if (template == "Army with Financials")
        {
            columns.Add(("Identified in CFO Audit or other review", _ => string.Empty));
            // The embedded \r\n is part of the header text and must stay as written.
            columns.Add(("Personnel Resources: \r\nCost Code", _ => string.Empty));
            columns.Add(("Personnel Resources: Funded Base Hours", _ => string.Empty));
            columns.Add(("Personnel Resources: Unfunded Base Hours", _ => string.Empty));
            columns.Add(("Personnel Resources: \r\nNon-Funding Obstacle", _ => string.Empty));
            columns.Add(("Personnel Resources: Non-Funded Obstacle Other Reason", _ => string.Empty));
            columns.Add(("Non-Personnel Resources: Cost Code", _ => string.Empty));
            columns.Add(("Non-Personnel Resources: Funded Amount", _ => string.Empty));
            columns.Add(("Non-Personnel Resources: Unfunded Amount", _ => string.Empty));
            columns.Add(("Non-Personnel Resources: Non-Funding Obstacle", _ => string.Empty));
            columns.Add(("Non-Personnel Resources: Non-Funding Obstacle Other reason", _ => string.Empty));
        }
        return columns;
    }

    /// <summary>
    /// The build runs on the thread pool. The token can stop it before it starts and between data
    /// rows, but not during export.
    /// </summary>
    public static Task<MemoryStream> WriteAsync(IReadOnlyList<PoamReportItem> items, PoamReportConfig config, CancellationToken ct = default)
        => Task.Run(() =>
        {
            var workbook = Build(items, config, ct);
            var stream = new MemoryStream();
            var formatProvider = new XlsxFormatProvider();
            formatProvider.Export(workbook, stream, null);
            // The stream is rewound so the caller can read it from the start. The caller owns the
            // stream and must dispose it.
            stream.Position = 0;
            return stream;
        }, ct);

    private static Workbook Build(IReadOnlyList<PoamReportItem> items, PoamReportConfig config, CancellationToken ct)
    {
        var workbook = new Workbook();
        var sheet    = workbook.Worksheets.Add();
        sheet.Name   = "POA&M";

        // The column count also sets the width of the info block, so the schema has to be built
        // before that block is written.
        var columns = ColumnsFor(config.Template);

        // Info block above the header row
        WriteMetadataBlock(sheet, config, columns.Count);

        // Row 6: Column headers (one per column)
        for (int c = 0; c < columns.Count; c++)
        {
            var cell = sheet.Cells[HeaderRowIndex, FirstColumn + c];
            cell.SetValue(columns[c].Header);
            cell.SetIsBold(true);
        }

        // Rows 7+: one row per item
        for (int row = 0; row < items.Count; row++)
        {
            // Cancellation is checked once per item, so a cancelled build stops before writing the
            // next row.
            ct.ThrowIfCancellationRequested();
            var item = items[row];

            for (int c = 0; c < columns.Count; c++)
            {
                string? value = columns[c].Get(item);
                // Null and empty values leave the cell unset rather than writing an empty string.
                // Blank-filled columns therefore produce no cell content at all.
                if (!string.IsNullOrEmpty(value))
                {
                    // Only values longer than ExcelCellLimit are cut; shorter text is written
                    // unchanged.
                    if (value.Length > ExcelCellLimit)
                        value = value.Substring(0, Math.Min(32675, value.Length)).Trim()
                              + "***OUTPUT EXCEEDED 32,767 CHARACTER LIMIT OF EXCEL AND HAD BEEN TRUNCATED***";
                    // The item's position in the list decides its row; items are written in the
                    // order given, with no sorting.
                    sheet.Cells[DataRowStart + row, FirstColumn + c].SetValue(value);
                }
            }
        }

        // Thin borders on the entire populated grid
        int lastRow = DataRowStart + Math.Max(items.Count - 1, 0);
        // When there are no items, lastRow still points at the first data row, so the bordered
        // range covers the header plus one empty row.
        var border  = new CellBorder(CellBorderStyle.Thin, Black);
        // The six borders are left, top, right, bottom, inside horizontal and inside vertical.
        // Passing null for the two diagonals leaves them undrawn.
        sheet.Cells[HeaderRowIndex, FirstColumn, lastRow, FirstColumn + columns.Count - 1]
            .SetBorders(new CellBorders(border, border, border, border, border, border, null, null));

        // Column A is unused; hide it.
        sheet.Columns[0].SetHidden(true);

        // Reference sheet
        PoamWorkbookLayout.WriteReferenceSheet(
            workbook, config.Template == "Navy");

        return workbook;
    }

    // -----------------------------------------------------------------
    // Metadata block — info lines above the header row
    // -----------------------------------------------------------------
    private static void WriteMetadataBlock(Worksheet sheet, PoamReportConfig config, int columnCount)
    {
        PoamWorkbookLayout.WriteInfoBlock(
            sheet,
            new PoamWorkbookLayout.InfoBlockValues(
                config.ClassificationMark,
                config.DateExported,
                config.ExportedBy,
                config.DodComponent,
                config.SystemProject,
                config.DodItRegistration,
                config.SystemType,
                config.PocName,
                config.PocPhone,
                config.PocEmail,
                config.OmbProjectId,
                config.SecurityCosts),
            columnCount);
    }
}

/// <summary>One mismatch between a field's actual and expected value.</summary>
public sealed record RiskMismatch(string Field, string Actual, string Expected);
