namespace VelriLio.ReportKit.Slides;

/// <summary>Text metrics in points, for a font the measurer was made with.</summary>
public interface ITextMeasurer
{
    double Width(string text, double sizePt, bool bold);

    double LineHeight(double sizePt);
}

/// <summary>The slide's shape; widescreen (16:9) is the default.</summary>
public enum SlideSize
{
    Widescreen,
    Standard,
}
