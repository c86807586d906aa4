namespace NorleRia.Views;

/// <summary>The Options page's section names, as its tab headers and its search name them.</summary>
public static class OptionSearchCatalog
{
    public const string General = "General";
    public const string Ssim = "SSIM";
    public const string KeyBindings = "Key Bindings";
    public const string Pdf = "PDF";
    public const string Ai = "AI";
    public const string Diagnostics = "Diagnostics";
}
