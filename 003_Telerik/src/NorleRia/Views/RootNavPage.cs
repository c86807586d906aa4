using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NorleRia.Messages;
using NorleRia.Services;
using NorleRia.Tours;

namespace NorleRia.Views;

/// <summary>
/// The program's root page: a button per page, and the shown page beside them. It shows the page
/// a <see cref="NavigateToPageMessage"/> names.
/// </summary>
public sealed class RootNavPage : FlyoutPage
{
    /// <summary>The page keys, in button order.</summary>
    public static readonly string[] PageKeys = ["Files", "Dashboard", "Analyze", "Ports", "Software", "Reports", "Options"];

    /// <summary>Older names the walkthroughs use for the same pages.</summary>
    static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ScanFiles"] = "Files",
        ["Config"] = "Options",
    };

    /// <summary>The page built for each key; a key without one shows an empty page.</summary>
    static readonly Dictionary<string, Type> PageTypes = new()
    {
        ["Dashboard"] = typeof(DashboardPage),
        ["Options"] = typeof(OptionsPage),
        ["Files"] = typeof(FilesPage),
        ["Analyze"] = typeof(AnalyzePage),
        ["Ports"] = typeof(PortsPage),
        ["Software"] = typeof(SoftwarePage),
        ["Reports"] = typeof(ReportsPage),
    };

    /// <summary>The key of the page shown now.</summary>
    public static string? ShownPageKey { get; private set; }

    readonly Dictionary<string, Page> _pages = new();
    readonly Grid _pane;

    public RootNavPage()
    {
        var buttons = new VerticalStackLayout { Spacing = 4, Padding = 8 };
        foreach (var key in PageKeys)
            buttons.Add(new Button { Text = key, AutomationId = "Nav" + key, Command = new Command(() => Show(key)) });
        // The walkthroughs' launcher, shown while the guided tours setting is on.
        var tours = new Button { Text = "Walkthroughs", AutomationId = "NavTours", IsVisible = ShowTours, Command = new Command(() => { if (TourServices.Runner is { } runner) runner.LauncherOpen = true; }) };
        buttons.Add(tours);
        WeakReferenceMessenger.Default.Register<RootNavPage, GuidedToursOptionChangedMessage>(this, (_, _) => tours.IsVisible = ShowTours);
        Flyout = new ContentPage { Title = "NorleRia", Content = _pane = new Grid { buttons } };
        FlyoutLayoutBehavior = FlyoutLayoutBehavior.Split;

        WeakReferenceMessenger.Default.Register<RootNavPage, NavigateToPageMessage>(this, (root, m) => root.Show(m.Page, m.Section));
        Show(PageKeys[0]);
    }

    /// <summary>
    /// Shows the page for <paramref name="key"/> (an unknown key changes nothing), then lets it
    /// refresh and open <paramref name="section"/>.
    /// </summary>
    public void Show(string key, string? section = null)
    {
        key = Aliases.GetValueOrDefault(key) ?? PageKeys.FirstOrDefault(k => k.Equals(key, StringComparison.OrdinalIgnoreCase)) ?? "";
        if (key.Length == 0)
            return;

        if (!_pages.TryGetValue(key, out var page))
            _pages[key] = page = Create(key);
        Detail = page;
        ShownPageKey = key;
        Services?.GetService<ViewActivity>()?.SetShownPage(key);

        (page as IRefreshOnShow)?.OnShown();
        if (section is not null)
            (page as INavigationSectionTarget)?.ShowSection(section);
    }

    /// <summary>Lays <paramref name="overlay"/> over the root page's own content (the walkthroughs' overlay).</summary>
    public void AddOverlay(View overlay) => _pane.Add(overlay);

    static bool ShowTours => Services?.GetService<ISettingsService>()?.ShowGuidedTours ?? false;

    static IServiceProvider? Services => IPlatformApplication.Current?.Services;

    static Page Create(string key) =>
        PageTypes.TryGetValue(key, out var type) && Services is { } services
            ? (Page)ActivatorUtilities.GetServiceOrCreateInstance(services, type)
            : new ContentPage { Title = key };
}

/// <summary>A page that brings itself up to date each time the root page shows it.</summary>
public interface IRefreshOnShow
{
    void OnShown();
}

/// <summary>A page that can open one of its sections by name, such as a tab's header.</summary>
public interface INavigationSectionTarget
{
    void ShowSection(string section);
}
