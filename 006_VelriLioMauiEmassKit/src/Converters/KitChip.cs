using System;
using Microsoft.Maui.Graphics;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.Converters;

/// <summary>
/// Resolves a chip color from a semantic "base" + one of three role suffixes — every chip
/// carries its role in the binding string, so restyling a chip lives in one file instead of
/// per binding site.
///
///   {...,Converter={x:StaticResource PoamStatusToColorConverter}, ConverterParameter=bg}      Background
///   {...,Converter={x:StaticResource SeverityLevelToColorConverter}, ConverterParameter=border} Border
///   {...,Converter={x:StaticResource PoamStatusToColorConverter}, ConverterParameter=fg}      Foreground
///
/// `bg` and `border` both carry the SEMANTIC family (Ongoing / CAT I / …). The foreground uses
/// the semantic base when there is one, and otherwise the theme text color.
/// </summary>
internal static class KitChip
{
    /// <summary>
    /// Alpha applied to the semantic base for a chip background, so the color reads as a wash
    /// while the border carries the full hue.
    /// </summary>
    public const float BackgroundAlpha = 0.18f;

    public static Color Resolve(Color baseColor, object? parameter)
    {
        // A null or non-string parameter becomes the empty string and so falls to the default arm,
        // which means a chip with no ConverterParameter resolves as a foreground color.
        switch ((parameter as string ?? string.Empty).ToLowerInvariant())
        {
            case "bg":
                // A null base means the value had no semantic family; the background is then
                // transparent, so an unknown status draws no wash rather than a gray one.
                return baseColor?.WithAlpha(BackgroundAlpha) ?? Colors.Transparent;
            case "border":
                // The border uses the full-strength base; for example a CAT II chip gets the CAT
                // II color at alpha 1 on its border and at 0.18 behind it.
                return baseColor ?? Colors.Transparent;
            default:
                // "fg" and unrecognised: the semantic base, else the theme text color.
                return baseColor ?? EmassKitTheme.Get("RadOnSurfaceColor", Colors.Black);
        }
    }

    // Semantic POA&M STATUS bases — unconditional.
    //
    // Resolved from the theme dictionary at draw time; the hex is kept as the fallback so a
    // missing key still draws.
    public static Color? StatusBase(string? value) => (value ?? string.Empty).Trim().ToLowerInvariant() switch
    {
        "ongoing"          => EmassKitTheme.Get("RadWarningColor", Color.FromArgb("#FFC000")),
        "completed"        => EmassKitTheme.Get("RadSuccessColor", Color.FromArgb("#37B400")),
        "risk accepted"    => EmassKitTheme.Get("RadInfoColor", Color.FromArgb("#0058E9")),
        "not applicable"   => EmassKitTheme.Get("RadSubtleColor", Colors.Gray),
        "archived"         => EmassKitTheme.Get("RadSubtleColor", Colors.Gray),
        _                  => null,
    };

    // Severity families (vuln, ATO impact, POA&M risk level): Very High/Critical → Critical,
    // High/CAT I → CAT I, Moderate/Medium/CAT II → CAT II, Low/CAT III/III → CAT III,
    // Very Low → success.
    public static Color? LevelBase(string? value) => (value ?? string.Empty).Trim().ToLowerInvariant() switch
    {
        "very high" or "critical" => EmassKitTheme.Get("Severity_Critical_Color", Color.FromArgb("#B00020")),
        "high" or "cat i" or "i"  => EmassKitTheme.Get("Severity_CAT_I_Color", Color.FromArgb("#D8464F")),
        "moderate" or "medium" or "cat ii" or "ii" => EmassKitTheme.Get("Severity_CAT_II_Color", Color.FromArgb("#E8A838")),
        "low" or "iii" or "cat iii" => EmassKitTheme.Get("Severity_CAT_III_Color", Color.FromArgb("#D9C04C")),
        "very low"                 => EmassKitTheme.Get("RadSuccessColor", Color.FromArgb("#37B400")),
        _                                          => null,
    };
}

/// <summary>Maps a POA&M status string straight to its semantic chip base (unconditional).</summary>
public sealed class PoamStatusToColorConverter : Microsoft.Maui.Controls.IValueConverter
{
    /// <summary>
    /// A non-string value becomes null here, which StatusBase treats like an unknown status and
    /// maps to no family.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => KitChip.Resolve(KitChip.StatusBase(value as string), parameter);

    /// <summary>
    /// These chip bindings are one-way, so converting back is never supported.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// Maps a severity/IAVM string straight to its semantic chip base. Used directly on the
/// Vuln # chip (a vulnerability's own severity).
/// </summary>
public sealed class SeverityLevelToColorConverter : Microsoft.Maui.Controls.IValueConverter
{
    /// <summary>
    /// Matching is case-insensitive and trimmed, so " CAT I " and "high" give the same color.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => KitChip.Resolve(KitChip.LevelBase(value as string), parameter);

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// Colors a drawer chip from its own ChipKind — so the SAME drawer covers both drawer families:
/// Vulns → Status (POA&M status) / Level (severity); POA&M items → Level (risk level). No
/// per-family component to maintain.
/// </summary>
public sealed class DrawerFieldChipColorConverter : Microsoft.Maui.Controls.IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Anything other than a DrawerField, or a chip kind other than Status or Level, resolves
        // with a null base, so its background and border come out transparent.
        Color? baseColor = value is ViewModels.DrawerField field
            ? field.ChipKind switch
            {
                ViewModels.DrawerChipKind.Status => KitChip.StatusBase(field.Value),
                ViewModels.DrawerChipKind.Level  => KitChip.LevelBase(field.Value),
                _ => null,
            }
            : null;
        return KitChip.Resolve(baseColor, parameter);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
