/*
 * Turns delimited text into rows of string fields, and then into a header list plus padded data
 * rows. Read uses the given separator or asks DetectDelimiter for one, tokenises the whole text
 * with ParseRows, then takes the chosen row as headers and the later non-blank rows as data. Both
 * the detection count and the parser ignore separators inside quoted fields. No state is kept
 * between calls.
 */
using System.Text;
using VelriLio.Maui.Baseline.Services.Export;

namespace VelriLio.Maui.Baseline.Services.Import;

/// <summary>
/// RFC 4180-style delimited text: <c>,</c>, tab, <c>;</c>, or <c>|</c> as the
/// separator, with <c>""</c> as the literal double-quote inside a quoted field.
/// </summary>
public static class DelimitedText
{
    /// <summary>
    /// Order matters for ties: DetectDelimiter switches only on a strictly higher count, so a line
    /// with two commas and two tabs resolves to the comma.
    /// </summary>
    private static readonly char[] Candidates = { ',', '\t', ';', '|' };

    /// <summary>
    /// Counts each candidate outside quotes on the first line that holds non-whitespace, and
    /// returns the one with the most. For "a;b;c" that is ';' with a count of 2. A line with no
    /// candidate, or null or empty text, gives ','.
    /// </summary>
    public static char DetectDelimiter(string? text)
    {
        var line = FirstNonEmptyLine(text);
        if (line.Length == 0)
            return ',';

        var delimiter = ',';
        var best = 0;
        foreach (var candidate in Candidates)
        {
            var count = CountOutsideQuotes(line, candidate);
            if (count > best)
            {
                delimiter = candidate;
                best = count;
            }
        }

        return delimiter;
    }

    /// <summary>
    /// Returns an empty list for null or empty text. Otherwise it walks the characters once,
    /// building fields in a StringBuilder and rows in a list. A blank line yields a row holding one
    /// empty string, which Read later drops from the data.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<string>> ParseRows(string? text, char delimiter)
    {
        var rows = new List<IReadOnlyList<string>>();
        if (string.IsNullOrEmpty(text))
            return rows;

        var fields = new List<string>();
        var field = new StringBuilder();

        void EndField()
        {
            fields.Add(field.ToString());
            field.Clear();
        }

        void EndRow()
        {
            EndField();
            // Stores a copy, because the same list is cleared and reused for the next row.
            rows.Add(fields.ToList());
            fields.Clear();
        }

        var inQuotes = false;
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];

            // Inside quotes, separators and line breaks are literal and "" becomes one quote. Any
            // other quote closes quoting, and later characters still append to the same field.
            if (inQuotes)
            {
                if (ch != '"')
                {
                    field.Append(ch);
                    continue;
                }

                if (i + 1 < text.Length && text[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else
                {
                    inQuotes = false;
                }

                continue;
            }

            // A quote opens quoting only as the first character of a field; in ab"c it is kept as
            // text.
            if (ch == '"' && field.Length == 0)
            {
                inQuotes = true;
            }
            else if (ch == delimiter)
            {
                EndField();
            }
            else if (ch == '\n' || ch == '\r')
            {
                // \r\n counts as one break because the \n is skipped; a lone \r or \n also ends
                // the row.
                EndRow();
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
            }
            else
            {
                field.Append(ch);
            }
        }

        // A trailing newline does not produce a phantom empty row.
        if (field.Length > 0 || fields.Count > 0)
            EndRow();

        return rows;
    }

    /// <summary>
    /// Splits delimited text like a spreadsheet sheet: <paramref name="headerRowIndex"/>
    /// is 1-based and selects the header row; the rows after it are the data.
    /// Header names are normalised so the column mapper can guess well - blank
    /// headers become "Column N", and rows are padded to the header width.
    /// </summary>
    public static ExcelSheetData Read(string? text, int headerRowIndex, char? delimiter = null)
    {
        var delim = delimiter ?? DetectDelimiter(text);
        var rows = ParseRows(text, delim);

        // Values below 1 are treated as 1. With headerRowIndex 2, rows[1] is the header and data
        // starts at rows[2]. Blank lines before the header still count as rows.
        var headerIndex = Math.Max(1, headerRowIndex) - 1;  // 1-based to 0-based
        if (headerIndex >= rows.Count)
            return new ExcelSheetData { Headers = Array.Empty<string>(), Rows = Array.Empty<IReadOnlyList<string>>() };

        var headers = NameColumns(rows[headerIndex]);
        // Rows whose cells are all whitespace are dropped. Short rows are padded with empty
        // strings, but longer rows keep their extra cells.
        var data = rows
            .Skip(headerIndex + 1)
            .Where(r => r.Any(c => !string.IsNullOrWhiteSpace(c)))
            .Select(r => Pad(r, headers.Count))
            .ToList();

        return new ExcelSheetData { Headers = headers, Rows = data };
    }

    private static IReadOnlyList<string> NameColumns(IReadOnlyList<string> row)
    {
        var names = new List<string>(row.Count);
        for (var i = 0; i < row.Count; i++)
        {
            var name = (row[i] ?? "").Trim();
            // The number is the 1-based position, so a blank third header becomes "Column 3".
            // Duplicate names are left as they are.
            names.Add(name.Length > 0 ? name : $"Column {i + 1}");
        }

        return names;
    }

    private static IReadOnlyList<string> Pad(IReadOnlyList<string> row, int width)
    {
        if (row.Count >= width)
            return row;

        var padded = new List<string>(width);
        padded.AddRange(row);
        while (padded.Count < width)
            padded.Add("");
        return padded;
    }

    private static string FirstNonEmptyLine(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return "";

        foreach (var line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (!string.IsNullOrWhiteSpace(line))
                return line;
        }

        return "";
    }

    /// <summary>
    /// Unlike ParseRows, any quote toggles the quoted state, not only one at a field start. Inside
    /// quotes, "" is skipped as an escaped quote.
    /// </summary>
    private static int CountOutsideQuotes(string line, char delimiter)
    {
        var count = 0;
        var inQuotes = false;
        for (var i = 0; i < line.Length; i++)
        {
            var ch = line[i];
            if (ch == '"')
            {
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    i++;
                else
                    inQuotes = !inQuotes;
            }
            else if (ch == delimiter && !inQuotes)
            {
                count++;
            }
        }

        return count;
    }
}
