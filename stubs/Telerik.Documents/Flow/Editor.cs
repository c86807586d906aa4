// Stand-in for Telerik Document Processing: inserts sections, text, fields and pictures into a flow document.
using SkiaSharp;
using Telerik.Documents.Primitives;

namespace Telerik.Documents.Flow.Model.Editing;

public sealed class RadFlowDocumentEditor
{
    private readonly RadFlowDocument _document;
    private Paragraph? _paragraph;
    private int _position;

    public RadFlowDocumentEditor(RadFlowDocument document) => _document = document;

    /// <summary>Adds an empty section at the end of the document.</summary>
    public Section InsertSection()
    {
        var section = new Section();
        _document.Sections.Add(section);
        return section;
    }

    /// <summary>Moves the insert position to the start of the paragraph.</summary>
    public void MoveToParagraphStart(Paragraph paragraph)
    {
        _paragraph = paragraph;
        _position = 0;
    }

    public Run InsertText(string text) => Insert(new Run(text));

    /// <summary>Inserts a field, such as PAGE or NUMPAGES, shown as <paramref name="result"/> until it is updated.</summary>
    public void InsertField(string code, string result) => Insert(new Run(result, code));

    /// <summary>Inserts a picture at its own pixel size. The format name is the file extension without its dot.</summary>
    public ImageInline InsertImageInline(Stream stream, string extension)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var data = buffer.ToArray();
        using var codec = SKCodec.Create(new MemoryStream(data))
            ?? throw new NotSupportedException($"The picture is not a {extension} image that can be read.");
        return Insert(new ImageInline(new Image(data, extension, new Size(codec.Info.Width, codec.Info.Height))));
    }

    private T Insert<T>(T inline)
        where T : InlineBase
    {
        var paragraph = _paragraph ?? throw new InvalidOperationException("Move the editor into a paragraph first.");
        paragraph.Inlines.Insert(Math.Min(_position, paragraph.Inlines.Count), inline);
        _position++;
        return inline;
    }
}
