/*
 * Sets the Telerik license path and restores the saved theme when the app is built, then creates
 * the root navigation window and starts a modal page without waiting for it.
 */
using NESSviewer.Core.Services;
using NorleRia.Services;

namespace NorleRia
{
    public partial class App : Application
    {
        private readonly INavigationService _navigationService;

        public App(INavigationService navigationService, IThemeService themeService)
        {
            InitializeComponent();
            // The license file is expected beside the app's base directory.
            Telerik.Licensing.StartupSettings.SetFilePath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Telerik.Licensing.license"));
            _navigationService = navigationService;
            // The saved theme or custom swatch comes back at start; without one, the default theme.
            var (theme, swatchId) = ThemeService.LoadSavedThemeChoice();
            // A saved swatch id is applied only if that swatch still exists; otherwise the saved
            // theme, or the current one when none was saved.
            if (swatchId != null && CustomSwatchManager.FindById(swatchId) != null)
                themeService.SetCustomSwatch(swatchId);
            else
                themeService.SetTheme(theme ?? ThemeService.CurrentTheme);
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            Window window = new Window(new Views.RootNavPage());
            // Not awaited, so the window returns at once while the modal page is created.
            _ = window.CreateModalPageOrShowErrorAsync();
            return window;
        }
    }
}
