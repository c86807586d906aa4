/*
 * Reads an eMASS POA&M Excel export into a detected template, a list of items and the system
 * identity found above the header row. LoadAsync checks that the file exists, unblocks it, then
 * runs the synchronous Load on a thread-pool task. Load tries the sheet named "POA&M" first and
 * parses the first sheet whose first twelve rows include a header row. Parse maps header names to
 * column indexes and reads each data row into a header-keyed dictionary. It forward-fills blank
 * IDs so continuation rows join their item, then groups rows by ID: item fields come from the
 * group's first row, and milestones come from every row.
 */
using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Parse always supplies System, so the null default only matters to other callers that build this
/// record directly.
/// </summary>
public sealed record PoamImportResult(
    PoamTemplate Template,
    List<PoamItem> Items,
    PoamSystemInfo? System = null);

public sealed record PoamSystemInfo(
    string? SystemName,
    string? ItRegistration);

public static class PoamExcelImporter
{
    private const string WorksheetName = "POA&M";
    /// <summary>
    /// Only rows 0 through 11 are searched, so a header row placed lower is never found and the
    /// sheet is skipped.
    /// </summary>
    private const int MaxHeaderScanRows = 12;
    private const string IdKey = "ID";
    /// <summary>
    /// Each inner array is one required column; its entries are alternative header spellings for
    /// that column.
    /// </summary>
    private static readonly string[][] RequiredHeaderGroups =
    [
        ["POA&M Item ID"],
        ["Security Checks"],
        ["POA&M Status", "Status"],
    ];

    public static async Task<PoamImportResult> LoadAsync(string filePath, CancellationToken ct = default)
    {
        // Checked before unblocking or reading, so a missing path surfaces as a typed load failure
        // rather than an I/O exception from the reader.
        if (!File.Exists(filePath))
            throw new WorkbookLoadException(WorkbookLoadFailure.FileNotFound, "File not found: " + filePath);

        await ExcelWorkbookLoader.EnsureUnblockedAsync(filePath);
        // Passing the token to Task.Run also cancels the work if cancellation is requested before
        // the task starts.
        return await Task.Run(() => Load(filePath, ct), ct);
    }

    private static PoamImportResult Load(string filePath, CancellationToken ct)
    {
        var sheets = XlsxLiteReader.Read(filePath);

        // Prefer the sheet named "POA&M" (case-insensitive), then any other sheet that carries
        // the same header row.
        var ordered = sheets.OrderBy(s => string.Equals(s.Name, WorksheetName, StringComparison.OrdinalIgnoreCase) ? 0 : 1);
        // OrderBy is a stable sort, so the other sheets keep their workbook order. The first sheet
        // with a header row wins, and later sheets are never parsed.
        foreach (var sheet in ordered)
        {
            ct.ThrowIfCancellationRequested();
            var headerRow = FindHeaderRow(sheet);
            if (headerRow < 0) continue;
            return Parse(sheet, headerRow, ct);
        }

        // Reached only when no sheet had all required headers in its first rows; listing the sheet
        // names helps tell a wrong file from a renamed sheet.
        throw new InvalidDataException(
            "No worksheet with the expected POA&M headers was found (sheets in this workbook: " +
            string.Join(", ", sheets.Select(s => "'" + s.Name + "'")) +
            "). This indicates the Excel file is not a POA&M exported from eMASS.");
    }

    private static int FindHeaderRow(XlsxLiteReader.LiteSheet sheet)
    {
        // Every alias in a group means the same column; a row is a header row if it carries at
        // least one alias of every group, so naming drift between eMASS exports still matches.
        var groups = RequiredHeaderGroups
            .Select(g => g.Select(PoamColumnMap.NormalizeHeader).ToArray())
            .ToArray();

        // Math.Min keeps the scan inside sheets that have fewer rows than the scan limit.
        for (int row = 0; row < Math.Min(MaxHeaderScanRows, sheet.Rows.Count); row++)
        {
            var normalized = sheet.Rows[row]
                .Select(PoamColumnMap.NormalizeHeader)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // A row holding "POA&M Item ID", "Security Checks" and "Status" matches, because
            // "Status" satisfies the third group. A row missing "Security Checks" does not match,
            // whatever else it holds.
            if (groups.All(g => g.Any(normalized.Contains))) return row;
        }
        return -1;
    }

    private static PoamImportResult Parse(XlsxLiteReader.LiteSheet sheet, int headerRow, CancellationToken ct)
    {
        var headers = ReadHeaderRow(sheet.Rows[headerRow]);
        var template = PoamColumnMap.DetectTemplate(headers.Keys);

        var rows = ReadRawRows(sheet, headerRow, headers, ct);
        // Must run before grouping; without it, continuation rows would have no ID and would all
        // fall into one empty-key group.
        ForwardFillIds(rows);

        // One item is built per distinct forward-filled ID; its fields come from the group's
        // first row, and every row of the group contributes milestones.
        var columnLookup = PoamColumnMap.BuildHeaderLookup();
        // The key is empty only when forward-filling found neither an earlier ID nor an earlier
        // POA&M Item ID. Such a group is still kept if any of its rows has content.
        var items = rows
            .GroupBy(r => r.GetValueOrDefault(IdKey) ?? string.Empty)
            .Where(g => g.Key.Length > 0 || g.Any(HasAnyContent))
            .Select(g => BuildItem(g, columnLookup))
            .ToList();

        // System info is read only from the rows above the header row that was found.
        return new PoamImportResult(template, items, ReadSystemInfo(sheet, headerRow));
    }

    /// <summary>
    /// Pulls the system identity off the sheet rows above the header row: each label cell's
    /// value is the first non-empty cell to its right.
    /// </summary>
    public static PoamSystemInfo ReadSystemInfo(XlsxLiteReader.LiteSheet sheet, int headerRow)
    {
        string? systemName = null, itRegistration = null;
        // Math.Min guards the case where the header index is past the end of the row list.
        for (int row = 0; row < Math.Min(headerRow, sheet.Rows.Count); row++)
        {
            var cells = sheet.Rows[row];
            for (int col = 0; col < cells.Count; col++)
            {
                // Normalizing and trimming the trailing colon lets "System / Project Name:" match
                // the bare label.
                var label = PoamColumnMap.NormalizeHeader(cells[col] ?? string.Empty).TrimEnd(':').Trim();
                if (label.Length == 0) continue;
                // The first match for each label wins; the same label in a later row or column is
                // ignored. Both the DoW and DoD spellings fill the same registration field.
                if (systemName is null && label.Equals("System / Project Name", StringComparison.OrdinalIgnoreCase))
                    systemName = LabelValue(cells, col);
                else if (itRegistration is null
                         && (label.Equals("DoW IT Registration No", StringComparison.OrdinalIgnoreCase)
                             || label.Equals("DoD IT Registration No", StringComparison.OrdinalIgnoreCase)))
                    itRegistration = LabelValue(cells, col);
            }
        }
        return new PoamSystemInfo(systemName, itRegistration);
    }

    private static Dictionary<string, int> ReadHeaderRow(IReadOnlyList<string> headerCells)
    {
        var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int c = 0; c < headerCells.Count; c++)
        {
            var name = PoamColumnMap.NormalizeHeader(headerCells[c]);

            // A blank or vulnerability-description header over the first column is keyed as the ID.
            if (c == 0 && (string.IsNullOrEmpty(name)
                           || name is "Control Vulnerability Description" or "Vulnerability Description"))
                name = IdKey;

            // Blank headers in columns other than the first get no key, so their cells are never
            // read.
            if (string.IsNullOrEmpty(name)) continue;

            // First occurrence wins for duplicate headers.
            map.TryAdd(name, c);
        }
        return map;
    }

    private static List<Dictionary<string, string?>> ReadRawRows(
        XlsxLiteReader.LiteSheet sheet,
        int headerRow,
        Dictionary<string, int> headers,
        CancellationToken ct)
    {
        var result = new List<Dictionary<string, string?>>();
        // Data starts on the row right after the header; anything above it is only used for system
        // info.
        for (int r = headerRow + 1; r < sheet.Rows.Count; r++)
        {
            ct.ThrowIfCancellationRequested();

            var cells = sheet.Rows[r];
            var row = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            bool any = false;
            foreach (var (header, colIndex) in headers)
            {
                // Rows can be shorter than the header row, so cells past the end read as empty.
                var text = colIndex < cells.Count && !string.IsNullOrWhiteSpace(cells[colIndex])
                    ? cells[colIndex]
                    : null;
                // Every mapped header gets a key in each row, with null for empty cells. Later
                // lookups therefore see null rather than a missing key.
                row[header] = text;
                any |= text is not null;
            }
            // Rows with no non-blank cell in any mapped column are dropped, so spacer rows never
            // become items or milestones.
            if (any) result.Add(row);
        }
        return result;
    }

    private static void ForwardFillIds(List<Dictionary<string, string?>> rows)
    {
        var controlIdKey = PoamColumnMap.NormalizeHeader("POA&M Item ID");
        string currentId = string.Empty;
        string currentControlId = string.Empty;
        // Once any row has had a first-column ID, blank IDs take the last one seen. Before that,
        // they fall back to the current POA&M Item ID.
        bool hasId = false;

        foreach (var row in rows)
        {
            var controlId = row.GetValueOrDefault(controlIdKey);
            if (!string.IsNullOrEmpty(controlId))
                currentControlId = controlId;
            else
                row[controlIdKey] = currentControlId;

            var anchor = row.GetValueOrDefault(IdKey);
            if (!string.IsNullOrEmpty(anchor))
            {
                currentId = anchor;
                hasId = true;
            }
            else
            {
                // Example: rows [ID "12", Item ID "A"] then [ID blank, Item ID blank] both get ID
                // "12", and the second also gets Item ID "A". With no first-column IDs at all, a
                // row whose Item ID is "V-1" gets ID "V-1".
                row[IdKey] = hasId ? currentId : currentControlId;
            }
        }
    }

    private static bool HasAnyContent(Dictionary<string, string?> row) =>
        row.Values.Any(v => !string.IsNullOrWhiteSpace(v));

    private static PoamItem BuildItem(
        IGrouping<string, Dictionary<string, string?>> group,
        Dictionary<string, PoamColumnMap.PoamColumn> columnLookup)
    {
        // GroupBy never yields an empty group, so First cannot throw here.
        var first = group.First();
        var item = new PoamItem { Id = group.Key };

        foreach (var (header, value) in first)
        {
            // The ID column is skipped because Id was already set from the group key. Headers with
            // no entry in the lookup are ignored.
            if (value is null || header == IdKey) continue;
            if (columnLookup.TryGetValue(header, out var col))
                col.Set(item, value);
        }
        // Derived fields are computed after the column setters so they read the imported
        // SecurityChecks and ControlsAps values.
        item.SecId = StripRevisionSuffix(item.SecurityChecks);

        var (control, family) = DeriveControls(item.ControlsAps);
        item.DerivedControl = control;
        item.DerivedControlFamily = family;

        BuildMilestones(group, item);
        return item;
    }

    private static void BuildMilestones(IEnumerable<Dictionary<string, string?>> rows, PoamItem item)
    {
        var flat = new List<string>();
        // MinValue marks "no scheduled date parsed yet", and LastMilestoneDate is left unset if it
        // never changes.
        DateTime newest = DateTime.MinValue;

        foreach (var row in rows)
        {
            var milestone = new PoamMilestone();
            foreach (var col in PoamColumnMap.MilestoneColumns)
            {
                var value = row.GetValueOrDefault(PoamColumnMap.NormalizeHeader(col.Header));
                if (value is not null)
                    col.Set(milestone, value);
            }

            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(milestone.Id)) parts.Add($"ID: {milestone.Id}");
            if (!string.IsNullOrWhiteSpace(milestone.Description)) parts.Add($"Description: {milestone.Description}");
            if (!string.IsNullOrWhiteSpace(milestone.Status)) parts.Add($"Status: {milestone.Status}");
            if (!string.IsNullOrWhiteSpace(milestone.StatusComments)) parts.Add($"Status Comments: {milestone.StatusComments}");
            if (!string.IsNullOrWhiteSpace(milestone.ScheduledDate))
            {
                parts.Add($"Scheduled Date: {milestone.ScheduledDate}");
                var scheduled = PoamColumnMap.ParseDate(milestone.ScheduledDate);
                if (scheduled is null)
                {
                    // A fallback for scheduled text that embeds a slash-separated date among other
                    // words. Only the first such match is tried, and DateTime.TryParse reads it
                    // with the current culture.
                    var match = System.Text.RegularExpressions.Regex.Match(milestone.ScheduledDate.Trim(), @"\d{1,2}/\d{1,2}/\d{4}");
                    if (match.Success && DateTime.TryParse(match.Value, out var parsed))
                        scheduled = parsed;
                }
                // A null scheduled date compares false, so unparsable dates never win. On equal
                // dates, the earlier row's description stays as LastMilestoneText.
                if (scheduled > newest)
                {
                    newest = scheduled.Value;
                    item.LastMilestoneText = milestone.Description?.Trim();
                }
            }
            if (!string.IsNullOrWhiteSpace(milestone.CompletionDate))
                parts.Add($"Completion Date: {milestone.CompletionDate}");

            // A row with none of the five milestone fields adds neither text nor a milestone.
            if (parts.Count == 0) continue;
            // Each line looks like "ID: 1; Status: Ongoing;", with fields in a fixed order and
            // only non-blank ones included.
            flat.Add(string.Join("; ", parts) + ";");
            item.Milestones.Add(milestone);
        }

        if (newest != DateTime.MinValue)
            item.LastMilestoneDate = newest;
        item.MilestonesText = flat.Count > 0 ? string.Join("\r\n", flat) : string.Empty;
    }

    internal static (string?, string?) DeriveControls(string? controlsAps)
    {
        // An empty or null input yields null for both values rather than empty strings.
        if (string.IsNullOrEmpty(controlsAps)) return (null, null);

        var families = new HashSet<string>();
        var controls = new HashSet<string>();
        foreach (var part in controlsAps.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // The family is the two-character prefix of each entry.
            if (part.Length >= 2)
                families.Add(part.Substring(0, 2));

            // Group sub-controls under their parent, so "AC.4" and "AC.4.3" are one control.
            var dot = part.IndexOf('.');
            // Example: "AC-2.1; AC-2; SI-4" gives controls "AC-2; SI-4" and families "AC; SI".
            // Both sets are case-sensitive, so "ac-2" and "AC-2" stay distinct.
            controls.Add(dot > 0 ? part.Substring(0, dot) : part);
        }

        // Ordinal sorting makes the joined output independent of the order of entries in the cell.
        return (
            string.Join("; ", controls.OrderBy(x => x, StringComparer.Ordinal)),
            string.Join("; ", families.OrderBy(x => x, StringComparer.Ordinal)));
    }

    /// <summary>
    /// Cuts a security check identifier at its first 'r', dropping the revision suffix.
    /// </summary>
    internal static string StripRevisionSuffix(string? securityCheck)
    {
        // Null and empty inputs are returned unchanged.
        if (string.IsNullOrEmpty(securityCheck)) return securityCheck!;
        // The search is case-sensitive and looks only for a lowercase 'r'. For example,
        // "SV-1234r5_rule" becomes "SV-1234", and an identifier with no 'r' is returned whole.
        var idx = securityCheck.IndexOf('r');
        return idx >= 0 ? securityCheck[..idx] : securityCheck;
    }

    /// <summary>
    /// Value for a label cell: the first non-empty cell to its right, unless that cell is
    /// itself a label (ends with ':'), in which case the row has no value.
    /// </summary>
    internal static string? LabelValue(IReadOnlyList<string> cells, int labelColumn)
    {
        for (int c = labelColumn + 1; c < cells.Count; c++)
        {
            var cell = cells[c]?.Trim();
            if (string.IsNullOrEmpty(cell)) continue;
            // Example: ["Name:", "", "Alpha"] with the label at 0 gives "Alpha", while ["Name:",
            // "Owner:"] gives null because the next value is another label.
            return cell.EndsWith(':') ? null : cell;
        }
        return null;
    }
}
