// Stand-in for Telerik Document Processing: font weight and style of a run.
namespace Telerik.Documents.Core.Fonts;

public enum FontWeight
{
    Normal,
    Bold,
}

public enum FontStyle
{
    Normal,
    Italic,
}

public static class FontWeights
{
    public static FontWeight Bold => FontWeight.Bold;
}

public static class FontStyles
{
    public static FontStyle Italic => FontStyle.Italic;
}
