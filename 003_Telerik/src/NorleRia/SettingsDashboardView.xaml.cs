/*
 * Loads the view's XAML, looks up a settings persistence service through ServiceHelper, and calls
 * SwitchPane after every size allocation once the base layout handling has run.
 */
using NESS.Maui.Services;
using NESS.Maui.Services.Interfaces;

namespace NorleRia
{
    public partial class SettingsDashboardView : ContentView
    {
        /// <summary>
        /// The field is nullable, so any code that uses it has to handle the case where no service
        /// was returned.
        /// </summary>
        private readonly ISettingsPersistenceService? _persistenceService;

        // ───────────── SettingsItem: matches XAML {m:SettingsItem Title="…"} ─────────────
        public class SettingsItem
        {
            public string Title { get; set; } = null!;
        }

        public SettingsDashboardView()
        {
            InitializeComponent();
            _persistenceService = ServiceHelper.GetService<ISettingsPersistenceService>();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            SwitchPane();
        }

        private void SwitchPane()
        {
        }
    }
}
