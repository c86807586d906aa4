using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Hosting;
using CommunityToolkit.Maui.Views;
using Maui.MaterialFrame;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Debug;
using NESSviewer.Core.Services;
using NESSviewer.Core.VulnerabilityManagement;
using NESSviewer.Core.VulnerabilityManagement.Evaluates;
using NESSviewer.Core.VulnerabilityManagement.Services;
using NESSviewer.Core.VulnerabilityManagement.Views;
using NorleRia.Database;
using NorleRia.Services;
using STIGkitBaseline.Database;
using STIGkitRemediationPlan.Services;
using STIGkitRemediationPlan.ViewModels;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.EmassKit;
using VelriLio.ReportKit.Services;
using Telerik.Maui.Controls.Compatibility;
using Telerik.Maui.Controls.Compatibility.Handlers.PickerMenu;
using Telerik.Maui.Controls.Compatibility.Handlers.TimePicker;
using Telerik.Maui.Controls.Compatibility.Platform;

namespace NorleRia
{
    public partial class App : Application
    {
        public static AppDataContext AppDataContext { get; private set; }

        public static RemediationPlanSettings Settings { get; private set; }

        public static UserPreferences UserPreferences { get; } = new UserPreferences();

        public static Services.TelemetryService Telemetry { get; private set; }

        public static double ScreenMenuWidth { get; private set; }

        public static double ScreenMenuWidthTablet { get; private set; }

        public static double ScreenHeight { get; set; }
        public static double ScreenWidth { get; set; }

        public static string CurrentScreen { get; set; }
        public static string LastScreen { get; set; }

        public App()
        {
            this.InitializeComponent();

            ExceptionHandling.RegisterAppWide();

            AppDataContext = new AppDataContext();

#if WINDOWS
			// Disable diagnostic wizard for reporting
            QuestPDF.Settings.EnableDebugging = false;

            // force usage of local runtime
			var path = "runtimes" + Path.DirectorySeparatorChar + "win-x64" + Path.DirectorySeparatorChar + "native";
            QuestPDF.Drawing.SkiaBuilder.Initialize(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
#endif

            var now = DateTime.Now;
            var logdate = now.Year + now.Month.ToString("00") + now.Day.ToString("00");
            Utilities.InitializeLogging(Path.Combine(DataDirectory, "Logs"), "NESSviewer_" + logdate + ".log", true);

            UserPreferences.LoadPreferences();

            // Load and initialize V2 Settings from MAUI Preferences (before Telemetry).
            // Note: UserPreferences.LoadPreferences() already synced Settings.Vms from
            // the DB and computed the merged Filter.  Do NOT overwrite Settings.Vms with
            // raw Preferences — at this point Preferences may hold stale/enterprise-
            // format values that would break the mapping step in LoadPreferences.
            // If the DB has no vulnerability data yet, Settings.Vms will be empty;
            // load from Preferences as a bootstrap.
            Settings = RemediationPlanSettings.LoadFromPreferences();
            if (Settings.Vms == null || Settings.Vms.Count == 0)
            {
                Settings.Vms = RemediationPlanPreferences.LoadVmsAsDictionary();
                // Rebuild Filter from the now-populated Vms
                Settings.Filter = (Settings.Vms.Count > 0)
                    ? Settings.Vms.Values.Aggregate(new Vm.F(),
                        (agg, vm) => new Vm.F {
                            F0 = agg.F0 || vm.Filter.F0,
                            F1 = agg.F1 || vm.Filter.F1,
                            F2 = agg.F2 || vm.Filter.F2,
                            F3 = agg.F3 || vm.Filter.F3,
                            F4 = agg.F4 || vm.Filter.F4,
                        })
                    : Settings.Vms.Values.FirstOrDefault(new Vm()).Filter;
            }

            // V2: Telemetry service (replaces V1 App.Emass)
            Telemetry = new Services.TelemetryService(ActivityApiKit.ActivityApi, Settings);

            // Restore window size from preferences (dev mode only; kiosk always fullscreen)
            if (!UserPreferences.IsKiosk)
            {
                UserPreferences.LoadWindowSizePreference();
                ScreenMenuWidth = 1082D;
                ScreenMenuWidthTablet = 550D;
            }
            else
            {
                ScreenMenuWidth = 1082D;
                ScreenMenuWidthTablet = 550D;
            }

            // Initialize VulnerabilityManager before any page tries to use it
            if (VulnerabilityManager.Instance == null)
            {
                var vulnDbService = new VulnerabilityManagementService();
                Task.Run(() => vulnDbService.InitializeAsync()).GetAwaiter().GetResult();
                VulnerabilityManager.InitializeOnce(new VulnerabilityManager(vulnDbService));
            }

            // Initialize startup timing and event collection
            StartupTimingService.Instance.CompleteStartup();
        }

        protected override void OnStart()
        {
            base.OnStart();
            Security.DeviceIdentification.SetIdentifier();
            UserPreferences.LoadUserPreferences();
            ActivityApiKit.ActivityApi.AccessServer();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            OpeningPage = new NavigationPage(new MainPage());
            return new Window(OpeningPage);
        }

        // Window size limits
        public static double WindowMinWidth = 800;
        public static double WindowMinHeight = 600;
        public static double WindowMaxWidth = 5500;
        public static double WindowMaxHeight = 7400;
    }
}
