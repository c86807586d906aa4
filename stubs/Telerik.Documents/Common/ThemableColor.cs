// Stand-in for Telerik Document Processing: a colour as the documents store it (no theme colours).
using Telerik.Documents.Media;

namespace Telerik.Documents.Common.Model;

public sealed class ThemableColor
{
    public ThemableColor(Color color) => Color = color;

    internal Color Color { get; }
}
