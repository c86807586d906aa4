namespace VelriLio.Maui.EmassKit.Services;

/// <summary>The theme colours the kit draws with, read from the host's resources.</summary>
public static class EmassKitTheme
{
    /// <summary>The keys the kit's views use, with the colours a host without a theme gets.</summary>
    private static readonly Dictionary<string, Color> Defaults = new()
    {
        ["RadSuccessColor"] = Color.FromArgb("#37B400"),
        ["RadWarningColor"] = Color.FromArgb("#FFC000"),
        ["RadErrorColor"] = Color.FromArgb("#F31700"),
        ["RadInfoColor"] = Color.FromArgb("#0058E9"),
        ["RadSubtleColor"] = Colors.Gray,
        ["RadOnSurfaceColor"] = Colors.Black,
        ["RadSurfaceColor"] = Colors.White,
        ["RadPrimaryColor"] = Color.FromArgb("#0058E9"),
        ["Severity_VeryHigh_Color"] = Color.FromArgb("#B00020"),
        ["Severity_High_Color"] = Color.FromArgb("#F31700"),
        ["Severity_Moderate_Color"] = Color.FromArgb("#FFC000"),
        ["Severity_Low_Color"] = Color.FromArgb("#37B400"),
        ["Severity_VeryLow_Color"] = Colors.Gray,
    };

    /// <summary>The host's colour under <paramref name="key"/>, else <paramref name="fallback"/>.</summary>
    public static Color Get(string key, Color fallback) =>
        Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Color color ? color : fallback;

    /// <summary>Adds the kit's colours the host's resources lack, so the views' lookups resolve.</summary>
    public static void EnsureDefaults()
    {
        if (Application.Current?.Resources is not { } resources) return;
        foreach (var (key, color) in Defaults)
            if (!resources.ContainsKey(key)) resources[key] = color;
    }
}
