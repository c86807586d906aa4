// Stand-in for Telerik Document Processing: a flow document held in memory (sections, paragraphs, runs, tables).
using Telerik.Documents.Common.Model;
using Telerik.Documents.Core.Fonts;
using Telerik.Documents.Flow.Model.Collections;
using Telerik.Documents.Flow.Model.Styles;
using Telerik.Documents.Model;
using Telerik.Documents.Primitives;

namespace Telerik.Documents.Flow.Model;

public sealed class RadFlowDocument
{
    public List<Section> Sections { get; } = [];
}

public abstract class BlockBase
{
    private protected BlockBase()
    {
    }
}

public abstract class InlineBase
{
    private protected InlineBase()
    {
    }
}

/// <summary>A part of the document with its own page setup, headers and footers.</summary>
public sealed class Section
{
    internal Section()
    {
    }

    public BlockCollection Blocks { get; } = new();

    /// <summary>The page size in device-independent pixels (96 a inch).</summary>
    public Size PageSize { get; set; } = PaperTypeConverter.ToSize(PaperTypes.Letter);

    public PageOrientation PageOrientation { get; set; }

    public Padding PageMargins { get; set; } = new(96);

    public Headers Headers { get; } = new();

    public Footers Footers { get; } = new();
}

public sealed class Headers
{
    internal Headers()
    {
    }

    internal Header? Default { get; private set; }

    /// <summary>Adds the header of every page, replacing one added before.</summary>
    public Header Add() => Default = new Header();
}

public sealed class Footers
{
    internal Footers()
    {
    }

    internal Footer? Default { get; private set; }

    /// <summary>Adds the footer of every page, replacing one added before.</summary>
    public Footer Add() => Default = new Footer();
}

public sealed class Header
{
    internal Header()
    {
    }

    public BlockCollection Blocks { get; } = new();
}

public sealed class Footer
{
    internal Footer()
    {
    }

    public BlockCollection Blocks { get; } = new();
}

public sealed class Paragraph : BlockBase
{
    internal Paragraph()
    {
    }

    public InlineCollection Inlines { get; } = new();

    public ParagraphSpacing Spacing { get; } = new();

    public Alignment TextAlignment { get; set; }

    public bool PageBreakBefore { get; set; }

    public bool KeepWithNextParagraph { get; set; }
}

public sealed class ParagraphSpacing
{
    internal ParagraphSpacing()
    {
    }

    public double SpacingBefore { get; set; }

    public double SpacingAfter { get; set; }
}

/// <summary>Text with one character format.</summary>
public sealed class Run : InlineBase
{
    internal Run(string text, string? fieldCode = null)
    {
        Text = text;
        FieldCode = fieldCode;
    }

    public string Text { get; }

    /// <summary>For the shown result of a field such as PAGE or NUMPAGES, the field's code.</summary>
    internal string? FieldCode { get; }

    public double FontSize { get; set; } = 11;

    public FontWeight FontWeight { get; set; }

    public FontStyle FontStyle { get; set; }

    public ThemableColor? ForegroundColor { get; set; }
}

/// <summary>A picture placed in the text.</summary>
public sealed class ImageInline : InlineBase
{
    internal ImageInline(Image image) => Image = image;

    public Image Image { get; }
}

public sealed class Image
{
    internal Image(byte[] data, string extension, Size size)
    {
        Data = data;
        Extension = extension;
        Size = size;
    }

    internal byte[] Data { get; }

    internal string Extension { get; }

    /// <summary>The shown size in device-independent pixels; at first the picture's own pixel size.</summary>
    public Size Size { get; set; }
}

public sealed class Table : BlockBase
{
    internal Table()
    {
    }

    public TableRowCollection Rows { get; } = new();

    public TableBorders? Borders { get; set; }

    public TableWidthUnit? PreferredWidth { get; set; }

    public TableLayoutType LayoutType { get; set; }
}

public sealed class TableRow
{
    internal TableRow()
    {
    }

    public TableCellCollection Cells { get; } = new();

    /// <summary>Whether the row repeats at the top of each page the table runs onto.</summary>
    public bool RepeatOnEveryPage { get; set; }
}

public sealed class TableCell
{
    internal TableCell()
    {
    }

    public BlockCollection Blocks { get; } = new();

    public TableCellShading Shading { get; } = new();

    public Padding? Padding { get; set; }

    public TableWidthUnit? PreferredWidth { get; set; }
}

public sealed class TableCellShading
{
    internal TableCellShading()
    {
    }

    public ThemableColor? BackgroundColor { get; set; }
}
