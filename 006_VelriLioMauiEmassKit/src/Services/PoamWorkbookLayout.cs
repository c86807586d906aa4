/*
 * Lays out parts of an exported Telerik spreadsheet workbook. WriteInfoBlock fills rows 0–5 of a
 * given sheet with a green classification bar and a grid of labelled, merged cells.
 * WriteReferenceSheet appends a hidden sheet of fixed lookup values. Both draw on the shared
 * colour fields and the two small private helpers at the end.
 */
using Telerik.Documents.Common.Model;
using Telerik.Documents.Media;
using Telerik.Documents.Spreadsheet.Model;

namespace VelriLio.Maui.EmassKit.Services
{
    /// <summary>
    /// Export-time workbook layout helpers shared by the exporters: the
    /// classification/info block at the top of the data sheet and the hidden
    /// reference sheet.
    /// </summary>
    internal static class PoamWorkbookLayout
    {
        /// <summary>
        /// Built once and reused for every fill, font and border. All are fully opaque.
        /// </summary>
        private static readonly ThemableColor Green = Color(0x00, 0x80, 0x00);
        private static readonly ThemableColor LightGray = Color(0xD3, 0xD3, 0xD3);
        private static readonly ThemableColor White = Color(0xFF, 0xFF, 0xFF);
        private static readonly ThemableColor Black = Color(0x00, 0x00, 0x00);

        /// <summary>
        /// Wraps an RGB triple in a ThemableColor with alpha 0xFF. Because this method is named
        /// Color, the Telerik Color type has to be written with its full namespace.
        /// </summary>
        private static ThemableColor Color(byte r, byte g, byte b) =>
            new ThemableColor(Telerik.Documents.Media.Color.FromArgb(0xFF, r, g, b));

        /// <summary>
        /// The values written into the info block.
        /// </summary>
        /// <param name="ClassificationMark">The classification banner text.</param>
        /// <param name="DateExported">The export date text.</param>
        /// <param name="ExportedBy">Who exported the workbook.</param>
        /// <param name="CcSaFa">"CC/S/A/FA" label value.</param>
        /// <param name="SystemProject">System / project name.</param>
        /// <param name="DowItRegistration">DoW IT registration number.</param>
        /// <param name="SystemType">"System Type" value.</param>
        public sealed record InfoBlockValues(
            string ClassificationMark,
            string DateExported,
            string ExportedBy,
            string CcSaFa,
            string SystemProject,
            string DowItRegistration,
            string SystemType,
            string? PocName = null,
            string? PocPhone = null,
            string? PocEmail = null,
            string? OmbProjectId = null,
            string? SecurityCosts = null);

        /// <summary>
        /// Writes the 6-row block: row 0 is the classification bar merged
        /// across at least column 35 (or <paramref name="lastColumnIndex"/> if
        /// wider); rows 1–5 hold the labelled values and are bordered across
        /// the same width.
        /// </summary>
        public static void WriteInfoBlock(Worksheet sheet, InfoBlockValues values, int lastColumnIndex)
        {
            // Bar width is the wider of the caller's last column and column 35. A lastColumnIndex
            // of 20 still merges columns 0–35, while 40 merges 0–40. The text and styling then go
            // on the merged range's top-left cell [0,0].
            sheet.Cells[0, 0, 0, System.Math.Max(lastColumnIndex, 35)].Merge();
            var classification = sheet.Cells[0, 0];
            classification.SetValue(values.ClassificationMark);
            classification.SetFill(PatternFill.CreateSolidFill(Green));
            classification.SetForeColor(White);
            classification.SetIsBold(true);
            classification.SetHorizontalAlignment(RadHorizontalAlignment.Center);

            // These five pairs fill rows 1–5 of the left-hand block in array order.
            var rows = new (string Label, string Value)[]
            {
                ("Date Exported:", values.DateExported),
                ("Exported By:", values.ExportedBy),
                ("CC/S/A/FA:", values.CcSaFa),
                ("System / Project Name:", values.SystemProject),
                ("DoW IT Registration No:", values.DowItRegistration),
            };

            for (var i = 0; i < rows.Length; i++)
            {
                // Offset by one because row 0 holds the bar, so i = 0 writes "Date Exported:" on
                // row 1.
                var row = i + 1;
                StyleLabel(sheet, row, 0, rows[i].Label);
                SetInfoValue(sheet, row, 5, rows[i].Value);
                // Each label spans columns 0–4 and each value spans columns 5–12.
                sheet.Cells[row, 0, row, 4].Merge();
                sheet.Cells[row, 5, row, 12].Merge();
            }

            // The right-hand fields sit in columns 13–20. The System Type value covers two rows
            // (1–2) across columns 14–16.
            StyleLabel(sheet, 1, 13, "System Type:");
            SetInfoValue(sheet, 1, 14, values.SystemType);
            sheet.Cells[1, 14, 2, 16].Merge();

            StyleLabel(sheet, 3, 13, "POC Name:");
            // The optional values may be null here. SetInfoValue skips null, so the label is still
            // written and the value cell stays blank.
            SetInfoValue(sheet, 3, 14, values.PocName!);
            sheet.Cells[3, 14, 3, 16].Merge();

            StyleLabel(sheet, 4, 13, "POC Phone:");
            SetInfoValue(sheet, 4, 14, values.PocPhone!);
            sheet.Cells[4, 14, 4, 16].Merge();

            StyleLabel(sheet, 5, 13, "POC E-Mail:");
            SetInfoValue(sheet, 5, 14, values.PocEmail!);
            sheet.Cells[5, 14, 5, 16].Merge();

            StyleLabel(sheet, 1, 17, "OMB Project ID:");
            // The OMB label is merged down rows 1–2 to match the height of its value cell.
            sheet.Cells[1, 17, 2, 17].Merge();
            SetInfoValue(sheet, 1, 18, values.OmbProjectId!);
            sheet.Cells[1, 18, 2, 19].Merge();

            StyleLabel(sheet, 4, 17, "Security Costs:");
            SetInfoValue(sheet, 4, 18, values.SecurityCosts!);
            sheet.Cells[4, 18, 4, 19].Merge();
            // Rows 3 and 5 in columns 17–20 hold no value; they are merged only to fill the grid.
            sheet.Cells[3, 17, 3, 20].Merge();
            sheet.Cells[5, 17, 5, 20].Merge();

            // Only the first four border slots get a thin black line, and the remaining four are
            // passed as null. The range covers rows 1–5 at the same width as the bar.
            var thinBlack = new CellBorder(CellBorderStyle.Thin, Black);
            sheet.Cells[1, 0, 5, System.Math.Max(lastColumnIndex, 35)].SetBorders(
                new CellBorders(thinBlack, thinBlack, thinBlack, thinBlack, null, null, null, null));
        }

        /// <summary>
        /// Adds the hidden "Sheet1" reference sheet with its 5-row lookup
        /// table, plus the "Navy_Standard" marker when requested.
        /// </summary>
        public static void WriteReferenceSheet(Workbook workbook, bool navyStandard)
        {
            // Appended after any sheets the workbook already has.
            var sheet = workbook.Worksheets.Add();
            sheet.Name = "Sheet1";
            // Five rows of four values each. They are written from row 1 downward in columns 0–3,
            // leaving row 0 empty, so "Completed" lands in cell [1,0].
            var rows = new[]
            {
                new[] { "Completed", "Very Low", "Very Low", "Open" },
                new[] { "Ongoing", "Low", "Low", "In Progress" },
                new[] { "Not Applicable", "Moderate", "Moderate", "Delayed" },
                new[] { "Archived", "High", "High", "Completed" },
                new[] { "Risk Accepted", "Very High", "Very High", "Archived" },
            };
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows[r].Length; c++)
                    sheet.Cells[r + 1, c].SetValue(rows[r][c]);

            // Row and column indexes are zero-based, so this is cell D12.
            if (navyStandard)
                sheet.Cells[11, 3].SetValue("Navy_Standard");

            // The sheet is hidden only after all its values are written.
            sheet.Visibility = SheetVisibility.Hidden;
        }

        private static void StyleLabel(Worksheet sheet, int row, int col, string text)
        {
            var cell = sheet.Cells[row, col];
            cell.SetValue(text);
            cell.SetIsBold(true);
            cell.SetFill(PatternFill.CreateSolidFill(LightGray));
        }

        /// <summary>
        /// A null or empty value leaves the cell untouched instead of writing an empty string into
        /// it.
        /// </summary>
        private static void SetInfoValue(Worksheet sheet, int row, int col, string text)
        {
            if (!string.IsNullOrEmpty(text))
                sheet.Cells[row, col].SetValue(text);
        }
    }
}
