using Microsoft.Maui.ApplicationModel;
using NorleRia.Services;
using NorleRia.ViewModels;
using VelriLio.Maui.EmassKit.Views;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

// Page-level section navigation (`ShowSection`) selects a tab of `optionsTabs` by its header text,
// or by one of the aliases below.
public partial class OptionsPage : INavigationSectionTarget, IRefreshOnShow
{
    private const string AiTabHeader = "AI";

    /// <summary>
    /// Keys are "&lt;name&gt; settings" and match case-insensitively. Each maps to the canonical
    /// header text. The AI entry maps to AiTabHeader rather than the catalog name, so the alias and
    /// the lazy-load check agree on the header.
    /// </summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        [$"{OptionSearchCatalog.General} settings"] = OptionSearchCatalog.General,
        [$"{OptionSearchCatalog.Ssim} settings"] = OptionSearchCatalog.Ssim,
        [$"{OptionSearchCatalog.KeyBindings} settings"] = OptionSearchCatalog.KeyBindings,
        [$"{OptionSearchCatalog.Pdf} settings"] = OptionSearchCatalog.Pdf,
        [$"{OptionSearchCatalog.Ai} settings"] = AiTabHeader,
        [$"{OptionSearchCatalog.Diagnostics} settings"] = OptionSearchCatalog.Diagnostics,
        // An old section name (the eMASS kit still sends it) for its current tab.
        ["Business Rules"] = "POA&M Rules",
    };

    public OptionsPage(OptionsViewModel viewModel)
    {
        InitializeComponent();
        generalHost.Content = CreateOptionsLayout();
        BindableLayout.SetItemTemplate(riskSeedRows, CreateRiskSeedRowTemplate());
        optionsTabs.SelectionChanged += OnTabSelectionChanged;

        // Tour support: switch to a top-level tab by its header text.
        NorleRia.Tours.TourServices.RegisterAction("options.showTab", header => ShowSection(header ?? ""));

        BindingContext = viewModel;
    }

    /// <summary>
    /// Reloads the preferences from settings whenever this page is shown
    /// (<see cref="OptionsViewModel.ReloadFromSettings"/>).
    /// </summary>
    public void OnShown()
    {
        if (BindingContext is OptionsViewModel vm)
            vm.ReloadFromSettings();
    }

    /// <summary>
    /// No-ops for headers outside this page.
    /// </summary>
    public void ShowSection(string section)
    {
        // Blank input, including the empty string the tour action passes for null, selects
        // nothing.
        if (string.IsNullOrWhiteSpace(section))
            return;

        // Copy the authored tabs into a list.
        var tabs = optionsTabs.Items.OfType<TabViewItem>().ToList();
        // An exact header match wins first. The alias table is consulted only when no header
        // matches. The match returns null when the canonical header is not among the authored
        // tabs.
        var target = SearchHeader(section, tabs)
                     ?? (Aliases.TryGetValue(section, out var canonical)
                         ? SearchHeader(canonical, tabs)
                         : null);
        if (target is not null)
            optionsTabs.SelectedItem = target;
    }

    private void OnTabSelectionChanged(object? sender, EventArgs e)
    {
        // The AI host's content is assigned lazily, the first time its tab is selected.
        if (aiTabHost.Content is not null)
            return;
        // Compared ordinal and case-sensitively against AiTabHeader. Renaming the tab header
        // without updating the constant leaves the AI panel never built.
        if (optionsTabs.SelectedItem is not TabViewItem item || item.HeaderText != AiTabHeader)
            return;

        // Built once. The null check above keeps later selections from replacing it.
        aiTabHost.Content = new AiSettingsView();
    }
}
