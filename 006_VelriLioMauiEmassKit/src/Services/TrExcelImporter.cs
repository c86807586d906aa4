/*
 * Turns the first worksheet that looks like a test-result export into a list of TestResultItem
 * rows. LoadAsync checks that the file exists, awaits the unblock step, then runs the synchronous
 * Load on a background task. Load walks the sheets in order. In each sheet it looks for a header
 * row, maps header names to column positions, and reads every row below it. Cancellation is
 * checked for each sheet and each row.
 */
using System.Globalization;
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>Reads eMASS <c>Control TestResult</c> exports — the input to TR POA&amp;M Import.</summary>
public static class TrExcelImporter
{
    /// <summary>
    /// All three headers must sit in the same row to count as a header row, and they are matched
    /// case-insensitively.
    /// </summary>
    private static readonly string[] RequiredHeaders = ["Control Acronym", "Control Information", "AP Acronym"];
    // Columns that repeat when previous test results are included in the export.
    private static readonly string[] ResultGroup  = ["Compliance Status", "Date Tested", "Tested By", "Test Results"];
    /// <summary>
    /// A header row below the first twelve rows is not found, so that sheet is skipped.
    /// </summary>
    private const int MaxHeaderScanRows = 12;

    public static async Task<List<TestResultItem>> LoadAsync(string filePath, CancellationToken ct = default)
    {
        if (!File.Exists(filePath))
            throw new WorkbookLoadException(WorkbookLoadFailure.FileNotFound, $"File not found: {filePath}");
        await ExcelWorkbookLoader.EnsureUnblockedAsync(filePath);
        // The token is passed to Task.Run as well, so cancelling before the work starts cancels
        // the task without running Load.
        return await Task.Run(() => Load(filePath, ct), ct);
    }

    private static List<TestResultItem> Load(string filePath, CancellationToken ct)
    {
        foreach (var sheet in XlsxLiteReader.Read(filePath))
        {
            ct.ThrowIfCancellationRequested();

            var headerRow = FindHeaderRow(sheet);
            // -1 from FindHeaderRow means this sheet has no matching header row.
            if (headerRow < 0) continue;

            var headers = BuildHeaderMap(sheet.Rows[headerRow]);
            var items   = new List<TestResultItem>();

            for (int r = headerRow + 1; r < sheet.Rows.Count; r++)
            {
                ct.ThrowIfCancellationRequested();
                var item = ReadRow(sheet.Rows[r], headers);
                if (item != null) items.Add(item);
            }

            // A sheet with a header but no readable data rows falls through to the next sheet
            // instead of returning an empty list.
            if (items.Count > 0) return items;   // this sheet has the shape; don't keep scanning
        }

        throw new InvalidDataException(
            "No worksheet in this workbook looks like an eMASS TR export (expected a header row containing " +
            string.Join(", ", RequiredHeaders) + ").");
    }

    private static int FindHeaderRow(XlsxLiteReader.LiteSheet sheet)
    {
        for (int r = 0; r < Math.Min(MaxHeaderScanRows, sheet.Rows.Count); r++)
        {
            var row = sheet.Rows[r];
            if (RequiredHeaders.All(h => row.Contains(h, StringComparer.OrdinalIgnoreCase)))
                return r;
        }
        return -1;
    }

    /// <summary>
    /// Each header name maps to its column indexes in left-to-right order, so a repeated header
    /// gives occurrence 0 for its first column, 1 for its second, and so on. Names differing only
    /// in case share one list, and blank header cells are ignored.
    /// </summary>
    private static Dictionary<string, List<int>> BuildHeaderMap(IReadOnlyList<string> headerCells)
    {
        var map = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < headerCells.Count; i++)
        {
            var header = headerCells[i];
            if (string.IsNullOrWhiteSpace(header)) continue;
            if (!map.TryGetValue(header, out var list)) map[header] = list = [];
            list.Add(i);
        }
        return map;
    }

    private static TestResultItem? ReadRow(IReadOnlyList<string> cells, Dictionary<string, List<int>> headers)
    {
        // Returns null when the header is absent, when the requested occurrence does not exist,
        // when the row is shorter than the column index, or when the cell is only whitespace.
        string? Get(string header, int occurrence = 0)
        {
            if (!headers.TryGetValue(header, out var cols) || cols.Count <= occurrence) return null;
            var col = cols[occurrence];
            var value = col < cells.Count ? cells[col] : "";
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
        DateTime? Date(string header, int occurrence = 0) => ParseDate(Get(header, occurrence));

        var controlAcronym = Get("Control Acronym");
        var apAcronym = Get("AP Acronym");
        // A row is kept if either acronym is present, so a row with only an AP acronym still
        // becomes an item.
        if (string.IsNullOrWhiteSpace(controlAcronym) && string.IsNullOrWhiteSpace(apAcronym))
            return null;   // blank/trailing row

        // When the result columns appear twice, the first group holds the current results and the
        // second the previous ones. With a single group, there are no current results and that
        // group is read as the previous record.
        bool hasPrevious = headers.TryGetValue("Compliance Status", out var statusCols) && statusCols.Count > 1;
        // -1 marks that there is no current-results group, and the ternaries below then leave
        // those four fields null. Only the Compliance Status column count decides which case
        // applies.
        int resultsOcc  = hasPrevious ? 0 : -1;
        int previousOcc = hasPrevious ? 1 : 0;

        return new TestResultItem
        {
            ControlAcronym              = Get("Control Acronym"),
            ControlFamily               = DeriveControlFamily(Get("Control Acronym")),
            ControlInformation          = Get("Control Information"),
            ControlImplementationStatus = Get("Control Implementation Status"),
            SecurityControlDesignation  = Get("Security Control Designation"),
            ControlImplementationNarrative = Get("Control Implementation Narrative"),
            ApAcronym                   = Get("AP Acronym"),
            Cci                         = Get("CCI"),
            CciDefinition               = Get("CCI Definition"),
            ImplementationGuidance      = Get("Implementation Guidance"),
            AssessmentProcedures        = Get("Assessment Procedures"),
            Inherited                   = Get("Inherited"),
            RemoteInheritanceInstance   = Get("Remote Inheritance Instance"),
            ComplianceStatus            = resultsOcc >= 0 ? Get("Compliance Status", resultsOcc) : null,
            DateTested                  = resultsOcc >= 0 ? Date("Date Tested", resultsOcc)      : null,
            TestedBy                    = resultsOcc >= 0 ? Get("Tested By", resultsOcc)         : null,
            TestResults                 = resultsOcc >= 0 ? Get("Test Results", resultsOcc)      : null,
            PreviousComplianceStatus    = Get("Compliance Status", previousOcc),
            PreviousDateTested          = Date("Date Tested", previousOcc),
            PreviousTestedBy            = Get("Tested By", previousOcc),
            PreviousTestResults         = Get("Test Results", previousOcc)
        };
    }

    private static string? DeriveControlFamily(string? controlAcronym)
    {
        if (string.IsNullOrEmpty(controlAcronym)) return null;
        // For example, "[r5] AC-2" becomes "AC-2", and the first two characters give "AC". Text of
        // two characters or fewer is returned whole.
        var c = controlAcronym.StartsWith("[r5] ", StringComparison.Ordinal) ? controlAcronym.Substring(5) : controlAcronym;
        return c.Length > 2 ? c.Substring(0, 2) : c;
    }

    /// <summary>
    /// A TR export stores missing dates as the string "N/A" and ordinary dates as OADates or date text.
    /// </summary>
    private static DateTime? ParseDate(string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || text.Equals("N/A", StringComparison.OrdinalIgnoreCase))
            return null;

        // Only numbers strictly between 20000 and 80000 are read as OADates. Any other numeric
        // text falls through to date-text parsing below.
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var oa)
            && oa is > 20000 and < 80000)
        {
            try { return DateTime.FromOADate(oa); }
            catch (ArgumentException) { return null; }
        }

        // Invariant culture is tried first, then the current culture. If both fail, the result is
        // null rather than an error.
        return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
            ? parsed
            : DateTime.TryParse(text, out parsed) ? parsed : null;
    }
}
