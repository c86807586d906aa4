using System.Globalization;
using System.Text;

namespace VelriLio.Maui.EmassKit.Services;

/// <summary>
/// Reads a results CSV (a header row naming "AP Acronym", "Compliance Status", "Date Tested",
/// "Tested By" and "Test Results", in any order) into rows for the CSV source.
/// </summary>
public static class CsvResultParser
{
    public static async Task<IReadOnlyList<TrCandidateBuilder.CsvResultRow>> ParseFileAsync(string path)
    {
        var records = ParseRecords(await File.ReadAllTextAsync(path));
        // An empty file gives no rows and no error, even though the AP Acronym column is otherwise
        // required.
        if (records.Count == 0) return [];

        var header = records[0].Select(h => h.Trim()).ToList();
        // Header names match case-insensitively after trimming. With a repeated header, the first
        // such column wins.
        int Col(string name) => header.FindIndex(h => h.Equals(name, StringComparison.OrdinalIgnoreCase));
        int ap = Col("AP Acronym"), status = Col("Compliance Status"), date = Col("Date Tested"), by = Col("Tested By"), results = Col("Test Results");
        // Only AP Acronym is required. Any other missing column yields null for that field in
        // every row.
        if (ap < 0) throw new InvalidDataException("The CSV has no \"AP Acronym\" column.");

        // Null for a missing column, a row shorter than the header, or a blank cell. Otherwise the
        // cell is trimmed.
        string? Cell(string[] r, int i) => i >= 0 && i < r.Length && r[i].Trim().Length > 0 ? r[i].Trim() : null;
        // Rows with no AP acronym are dropped, which also removes blank lines.
        return records.Skip(1)
            .Where(r => Cell(r, ap) is not null)
            .Select(r => new TrCandidateBuilder.CsvResultRow(
                Cell(r, ap)!,
                Cell(r, status),
                DateTime.TryParse(Cell(r, date), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null,
                Cell(r, by),
                Cell(r, results)))
            .ToList();
    }

    /// <summary>RFC 4180 records: quoted cells may hold commas, doubled quotes and line breaks.</summary>
    private static List<string[]> ParseRecords(string text)
    {
        var records = new List<string[]>();
        var row = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                // Inside quotes, "" stands for one literal quote. A quote may open quoting
                // mid-cell as well.
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                else if (c == '"') quoted = false;
                else cell.Append(c);
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(cell.ToString()); cell.Clear(); }
            else if (c == '\n' || c == '\r')
            {
                // CRLF counts as one break, and a lone CR or LF also ends a record.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                row.Add(cell.ToString()); cell.Clear();
                records.Add(row.ToArray()); row.Clear();
            }
            else cell.Append(c);
        }
        // Keeps a last record that has no line break after it. A trailing break adds no empty
        // record.
        if (cell.Length > 0 || row.Count > 0) { row.Add(cell.ToString()); records.Add(row.ToArray()); }
        return records;
    }
}
