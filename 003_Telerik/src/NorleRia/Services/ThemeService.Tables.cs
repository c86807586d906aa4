using System.Text.RegularExpressions;

namespace NorleRia.Services
{
    public sealed partial class ThemeService
    {
        static ThemeService()
        {
            AlphaVariantKey = new Regex(@"^(.+)_(\d{1,2})$", RegexOptions.CultureInvariant);

            // Severity and finding-status colours: the palettes set their own, the built-in swatches have none.
            AppDomainDefaults = new (string Key, Color Dark, Color Light)[]
            {
                ("Severity_Critical_Color", Color.FromArgb("#BA68C8"), Color.FromArgb("#7B1FA2")),
                ("Severity_CAT_I_Color", Color.FromArgb("#EF5350"), Color.FromArgb("#C62828")),
                ("Severity_CAT_II_Color", Color.FromArgb("#FFA726"), Color.FromArgb("#EF6C00")),
                ("Severity_CAT_III_Color", Color.FromArgb("#FFEE58"), Color.FromArgb("#F9A825")),
                ("Severity_Info_Color", Color.FromArgb("#64B5F6"), Color.FromArgb("#1976D2")),
                ("FindingStatus_Open_Color", Color.FromArgb("#EF5350"), Color.FromArgb("#C62828")),
                ("FindingStatus_NotReviewed_Color", Color.FromArgb("#BDBDBD"), Color.FromArgb("#757575")),
                ("FindingStatus_NotAFinding_Color", Color.FromArgb("#66BB6A"), Color.FromArgb("#2E7D32")),
                ("FindingStatus_NA_Color", Color.FromArgb("#90A4AE"), Color.FromArgb("#546E7A")),
            };

            // The palettes set these themselves; under a built-in swatch they follow its tokens.
            ReadabilityTokenDefaults = new (string Key, string Source)[]
            {
                ("RadOnSurfaceColor", "RadOnAppSurfaceColor"),
                ("RadSurfaceLowColor", "RadSurfaceColor"),
                ("RadOnSurfaceLowColor", "RadSubtleColor"),
                ("Severity_Critical_TextColor", "Severity_Critical_Color"),
                ("Severity_CAT_I_TextColor", "Severity_CAT_I_Color"),
                ("Severity_CAT_II_TextColor", "Severity_CAT_II_Color"),
                ("Severity_CAT_III_TextColor", "Severity_CAT_III_Color"),
                ("Severity_Info_TextColor", "Severity_Info_Color"),
                ("FindingStatus_Open_TextColor", "FindingStatus_Open_Color"),
                ("FindingStatus_NotReviewed_TextColor", "FindingStatus_NotReviewed_Color"),
                ("FindingStatus_NotAFinding_TextColor", "FindingStatus_NotAFinding_Color"),
                ("FindingStatus_NA_TextColor", "FindingStatus_NA_Color"),
            };

            // Subtle text on the dark built-in swatches is lifted for contrast.
            var darkFixes = new (string Key, string Hex)[] { ("RadSubtleColor", "#B4B4B4") };
            BuiltInReadabilityFixes = new Dictionary<TelerikTheme, (string Key, string Hex)[]>
            {
                { TelerikTheme.TelerikMainDark, darkFixes },
                { TelerikTheme.TelerikOceanBlueDark, darkFixes },
                { TelerikTheme.TelerikPurpleDark, darkFixes },
                { TelerikTheme.TelerikTurquoiseDark, darkFixes },
            };
        }
    }
}
