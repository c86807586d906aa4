namespace NorleRia.Services
{
    /// <summary>The colour theme in use and the switch between themes and custom swatches.</summary>
    public interface IThemeService
    {
        TelerikTheme CurrentTheme { get; }
        string ActiveCustomSwatchId { get; }
        event EventHandler<ThemeChangedEventArgs> ThemeChanged;
        void SetTheme(TelerikTheme theme);
        Task SetThemeAsync(TelerikTheme theme);
        void SetCustomSwatch(string swatchId);
        Task SetCustomSwatchAsync(string swatchId);
        string GetThemeDisplayName(TelerikTheme theme);
    }

    public class ThemeChangedEventArgs(TelerikTheme theme) : EventArgs
    {
        public TelerikTheme Theme { get; } = theme;
    }
}
