namespace NorleRia
{
    /// <summary>
    /// The theme TelerikThemeResources merges. Default must stay first (0): a new TelerikThemeResources
    /// merges default(TelerikTheme), which adds nothing. The "Platform"/"Telerik" name prefix picks the
    /// style family.
    /// </summary>
    public enum TelerikTheme
    {
        Default,
        PlatformLight,
        PlatformDark,
        TelerikMain,
        TelerikMainDark,
        TelerikOceanBlue,
        TelerikOceanBlueDark,
        TelerikPurple,
        TelerikPurpleDark,
        TelerikTurquoise,
        TelerikTurquoiseDark,
    }
}
