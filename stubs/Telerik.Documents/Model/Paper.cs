// Stand-in for Telerik Document Processing: paper sizes and page orientation.
using Telerik.Documents.Primitives;

namespace Telerik.Documents.Model;

public enum PaperTypes
{
    Letter,
    A4,
}

public enum PageOrientation
{
    Portrait,
    Landscape,
}

public static class PaperTypeConverter
{
    /// <summary>The paper's portrait size in device-independent pixels (96 a inch).</summary>
    public static Size ToSize(PaperTypes type) => type switch
    {
        PaperTypes.Letter => new Size(8.5 * 96, 11 * 96),
        PaperTypes.A4 => new Size(210 / 25.4 * 96, 297 / 25.4 * 96),
        _ => throw new ArgumentOutOfRangeException(nameof(type)),
    };
}
