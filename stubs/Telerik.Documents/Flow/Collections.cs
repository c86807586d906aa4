// Stand-in for Telerik Document Processing: the child lists of flow document elements.
using System.Collections;

namespace Telerik.Documents.Flow.Model.Collections;

public sealed class BlockCollection : IEnumerable<BlockBase>
{
    private readonly List<BlockBase> _blocks = [];

    internal BlockCollection()
    {
    }

    public Paragraph AddParagraph() => Add(new Paragraph());

    public Table AddTable() => Add(new Table());

    private T Add<T>(T block)
        where T : BlockBase
    {
        _blocks.Add(block);
        return block;
    }

    public IEnumerator<BlockBase> GetEnumerator() => _blocks.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class InlineCollection : IEnumerable<InlineBase>
{
    private readonly List<InlineBase> _inlines = [];

    internal InlineCollection()
    {
    }

    public Run AddRun(string text)
    {
        var run = new Run(text);
        _inlines.Add(run);
        return run;
    }

    /// <summary>
    /// Count and Insert are internal in this stub, whereas Telerik Document Processing makes both
    /// public on its element collections.
    /// </summary>
    internal int Count => _inlines.Count;

    internal void Insert(int index, InlineBase inline) => _inlines.Insert(index, inline);

    public IEnumerator<InlineBase> GetEnumerator() => _inlines.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class TableRowCollection : IEnumerable<TableRow>
{
    private readonly List<TableRow> _rows = [];

    internal TableRowCollection()
    {
    }

    public TableRow this[int index] => _rows[index];

    public TableRow AddTableRow()
    {
        var row = new TableRow();
        _rows.Add(row);
        return row;
    }

    public IEnumerator<TableRow> GetEnumerator() => _rows.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class TableCellCollection : IEnumerable<TableCell>
{
    private readonly List<TableCell> _cells = [];

    internal TableCellCollection()
    {
    }

    public TableCell this[int index] => _cells[index];

    public TableCell AddTableCell()
    {
        var cell = new TableCell();
        _cells.Add(cell);
        return cell;
    }

    public IEnumerator<TableCell> GetEnumerator() => _cells.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
