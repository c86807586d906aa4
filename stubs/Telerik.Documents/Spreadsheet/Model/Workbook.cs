// Stand-in for Telerik Document Processing: the workbook and its worksheets.
using System.Collections;

namespace Telerik.Documents.Spreadsheet.Model;

public sealed class Workbook
{
    public Workbook()
    {
        Worksheets = new WorksheetCollection(this);
    }

    public WorksheetCollection Worksheets { get; }

    /// <summary>The sheet shown when the file opens; the first sheet added until set.</summary>
    public Worksheet? ActiveWorksheet { get; set; }

    public WorkbookHistory History { get; } = new();
}

/// <summary>The undo history switch. The stand-in keeps no undo history, so the switch changes nothing.</summary>
public sealed class WorkbookHistory
{
    public bool IsEnabled { get; set; } = true;
}

public sealed class WorksheetCollection : IEnumerable<Worksheet>
{
    private readonly Workbook _workbook;
    private readonly List<Worksheet> _sheets = [];

    internal WorksheetCollection(Workbook workbook) => _workbook = workbook;

    public Worksheet this[int index] => _sheets[index];

    /// <summary>Adds a sheet named "Sheet1", "Sheet2", ... after the existing sheets.</summary>
    public Worksheet Add()
    {
        var number = _sheets.Count + 1;
        while (_sheets.Any(s => s.Name.Equals($"Sheet{number}", StringComparison.OrdinalIgnoreCase)))
            number++;
        var sheet = new Worksheet($"Sheet{number}");
        _sheets.Add(sheet);
        _workbook.ActiveWorksheet ??= sheet;
        return sheet;
    }

    public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
