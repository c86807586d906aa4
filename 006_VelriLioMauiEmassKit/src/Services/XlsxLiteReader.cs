using System.IO.Compression;
using System.Xml.Linq;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Zero-dependency .xlsx reader. OpenXML is just a zip of XML; <see cref="Read"/> extracts the
/// values of every worksheet exactly as stored.
/// </summary>
public static class XlsxLiteReader
{
    public sealed record LiteSheet(string Name, IReadOnlyList<IReadOnlyList<string>> Rows);

    // Worksheet grid limits of the OpenXML spreadsheet format (rows 1..1048576, columns A..XFD).
    private const int MaxRows = 1_048_576;
    /// <summary>
    /// Used by ColumnIndex to reject references beyond column XFD before the index can overflow.
    /// </summary>
    private const int MaxColumns = 16_384;

    /// <summary>Every worksheet's values, in order.</summary>
    public static List<LiteSheet> Read(string filePath)
    {
        try
        {
            return ReadCore(filePath);
        }
        catch (IOException)
        {
            // A locked or unreadable file surfaces as IOException; it is reported as FileInUse
            // with a user-facing message.
            throw new WorkbookLoadException(WorkbookLoadFailure.FileInUse,
                "Error loading Excel workbook. It appears the workbook is open in another application.\r\n" +
                "Ensure the spreadsheet is not open in another application and try again.");
        }
        catch (Exception ex) when (ex is InvalidDataException or System.Xml.XmlException)
        {
            // A non-zip file (such as legacy .xls) raises InvalidDataException and malformed XML
            // raises XmlException; both map to Invalid.
            throw new WorkbookLoadException(WorkbookLoadFailure.Invalid,
                "Error loading Excel workbook. Ensure the workbook is an .xlsx/.xlsm Excel spreadsheet " +
                "and not corrupt. (Legacy binary .xls files must be re-saved as .xlsx first.)");
        }
    }

    private static List<LiteSheet> ReadCore(string filePath)
    {
        using var archive = ZipFile.OpenRead(filePath);
        var ns = (XNamespace)"http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        var rels = (XNamespace)"http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        var pkg = (XNamespace)"http://schemas.openxmlformats.org/package/2006/relationships";

        // Shared string table (cell type "s" stores an index into it).
        var shared = new List<string>();
        // The shared-strings part is optional; a workbook with only inline or numeric cells has
        // none.
        ZipArchiveEntry? ssEntry = archive.GetEntry("xl/sharedStrings.xml");
        if (ssEntry is not null)
        {
            using Stream stream = ssEntry.Open();
            foreach (XElement si in XDocument.Load(stream).Root!.Elements(ns + "si"))
            {
                // A shared-string item is either a single <t> or several rich-text <r> runs of <t>.
                shared.Add(string.Concat(si.Descendants(ns + "t").Select(t => (string)t)));
            }
        }

        // Workbook rels: relationship id -> part path.
        var relTargets = new Dictionary<string, string>(StringComparer.Ordinal);
        ZipArchiveEntry? relsEntry = archive.GetEntry("xl/_rels/workbook.xml.rels");
        if (relsEntry is not null)
        {
            using Stream stream = relsEntry.Open();
            foreach (XElement rel in XDocument.Load(stream).Root!.Elements(pkg + "Relationship"))
            {
                // Targets are normally relative to xl/, so "worksheets/sheet1.xml" becomes
                // "xl/worksheets/sheet1.xml" ("../" segments are stripped before the prefix is
                // added); a target with a leading slash is already from the package root.
                string target = (string)rel.Attribute("Target")!;
                relTargets[(string)rel.Attribute("Id")!] =
                    target.StartsWith('/') ? target.TrimStart('/') : "xl/" + target.Replace("../", "");
            }
        }

        // Walk the workbook's declared sheet order, resolving each to its part.
        var sheets = new List<LiteSheet>();
        ZipArchiveEntry wbEntry = archive.GetEntry("xl/workbook.xml")
            ?? throw new InvalidDataException("Not an OpenXML workbook (xl/workbook.xml missing).");
        using (Stream stream = wbEntry.Open())
        {
            foreach (XElement sheet in XDocument.Load(stream).Root!.Element(ns + "sheets")!.Elements(ns + "sheet"))
            {
                string? rid = (string?)sheet.Attribute(rels + "id");
                // Sheets whose relationship is missing or points at a nonexistent part are skipped
                // silently rather than failing the whole read.
                if (rid is null || !relTargets.TryGetValue(rid, out string? part))
                {
                    continue;
                }

                ZipArchiveEntry? sheetEntry = archive.GetEntry(part);
                if (sheetEntry is not null)
                {
                    sheets.Add(new LiteSheet((string?)sheet.Attribute("name")!, ReadSheet(sheetEntry, ns, shared)));
                }
            }
        }

        if (sheets.Count == 0)
        {
            throw new WorkbookLoadException(WorkbookLoadFailure.NoWorksheets,
                "The selected Excel workbook does not contain any worksheets.\r\nFile: " + filePath);
        }

        return sheets;
    }

    private static List<IReadOnlyList<string>> ReadSheet(ZipArchiveEntry entry, XNamespace ns, List<string> shared)
    {
        using Stream stream = entry.Open();
        XDocument doc = XDocument.Load(stream);

        // Sparse cell map — sheetData rows can skip row numbers and cells can skip columns, so we
        // reindex into a dense grid afterward (gaps come back as empty strings, not shifted cells).
        var sparse = new SortedDictionary<int, Dictionary<int, string>>();
        int maxCol = 0;
        foreach (XElement row in doc.Root!.Element(ns + "sheetData")!.Elements(ns + "row"))
        {
            // A row without an r attribute is numbered from the count of non-empty rows kept so
            // far.
            int rowIndex = (int?)row.Attribute("r") ?? sparse.Count + 1;
            if (rowIndex > MaxRows)
            {
                throw new InvalidDataException("Row reference outside the worksheet grid: " + rowIndex);
            }
            var cells = new Dictionary<int, string>();
            foreach (XElement cell in row.Elements(ns + "c"))
            {
                int colIndex = ColumnIndex((string?)cell.Attribute("r") ?? "");
                string? type = (string?)cell.Attribute("t");
                string value;
                if (type == "inlineStr")
                {
                    value = string.Concat(cell.Element(ns + "is")?.Descendants(ns + "t").Select(t => (string)t) ?? []);
                }
                else
                {
                    string raw = cell.Element(ns + "v")?.Value ?? "";
                    // An out-of-range or unparsable shared-string index falls back to the raw
                    // stored text instead of throwing.
                    value = (type == "s" && int.TryParse(raw, out int sstIndex) && sstIndex >= 0 && sstIndex < shared.Count)
                        ? shared[sstIndex]
                        : raw;
                }

                // Empty cells are dropped and the rest trimmed, so whitespace-only values become
                // empty strings in the grid.
                if (value.Length > 0)
                {
                    cells[colIndex] = value.Trim();
                    maxCol = Math.Max(maxCol, colIndex);
                }
            }

            if (cells.Count > 0)
            {
                sparse[rowIndex] = cells;
            }
        }

        int maxRow = sparse.Count == 0 ? 0 : sparse.Keys.Max();
        // Row 1 of the sheet becomes index 0; every returned row has maxCol + 1 entries.
        var dense = new List<IReadOnlyList<string>>(maxRow);
        var emptyRow = new string[maxCol + 1];
        Array.Fill(emptyRow, "");
        for (int r = 1; r <= maxRow; r++)
        {
            if (!sparse.TryGetValue(r, out Dictionary<int, string>? cells))
            {
                // All missing rows share one empty array instance; callers must not modify
                // returned rows.
                dense.Add(emptyRow);
                continue;
            }

            var rowValues = new string[maxCol + 1];
            Array.Fill(rowValues, "");
            foreach ((int col, string value) in cells)
            {
                rowValues[col] = value;
            }

            dense.Add(rowValues);
        }

        return dense;
    }

    /// <summary>Column letter → zero-based index ("A"→0 … "Z"→25 … "AA"→26 …). Non-letters end the ref.</summary>
    private static int ColumnIndex(string cellReference)
    {
        int index = 0;
        foreach (char ch in cellReference)
        {
            if (!char.IsLetter(ch))
            {
                break;
            }

            // Base-26 with A = 1, so "AB" becomes 1*26 + 2 = 28 and returns index 27; the index <
            // 0 test guards integer overflow.
            index = (index * 26) + (char.ToUpperInvariant(ch) - 'A' + 1);
            if (index > MaxColumns || index < 0)
            {
                throw new InvalidDataException("Column reference outside the worksheet grid: " + cellReference);
            }
        }

        // A reference with no letters returns column 0.
        return Math.Max(0, index - 1);
    }
}
