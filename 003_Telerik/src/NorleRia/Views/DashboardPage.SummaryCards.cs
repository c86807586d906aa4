/*
 * Builds the dashboard's summary section in code: a violations banner, a count-mode switch and a
 * wrapping grid of tappable cards, with every dynamic value bound by property name to
 * DashboardViewModel. Each card carries a key that a tap passes to the view model's
 * OpenCardCommand. Optional severity-label and sub-count lines appear only when their binding
 * paths are given. All paths resolve against the inherited BindingContext, so the page needs a
 * DashboardViewModel as its context for text, visibility and taps to work.
 */
using NorleRia.ViewModels;

namespace NorleRia.Views;

public partial class DashboardPage : ContentPage
{
    // Violation banner, count-mode switch and the tappable summary cards.
    private View BuildSummaryCards()
    {
        var banner = new Border { Content = CreateBoundLabel(nameof(DashboardViewModel.ViolationsSummary)) };
        // Visibility follows HasViolations, not whether the summary text is empty.
        banner.SetBinding(VisualElement.IsVisibleProperty, nameof(DashboardViewModel.HasViolations));

        var countMode = new Switch { AutomationId = "CountMode" };
        // TwoWay writes the user's toggle back into CountByUniquePlugin, while the neighbouring
        // label shows CountModeLabel.
        countMode.SetBinding(Switch.IsToggledProperty, nameof(DashboardViewModel.CountByUniquePlugin), BindingMode.TwoWay);

        return new VerticalStackLayout { Children = {
            new Label { Text = "Vulnerability Dashboard", StyleClass = new[] { "SectionHeader" } },
            new Label { Text = "Open each cell for a ranked list. Counts mirror the Excel generator (Primary findings = unique (Plugin ID, Port)).",
                        StyleClass = new[] { "MutedLabel" } },
            banner,
            new HorizontalStackLayout { Children = {
                CreateBoundLabel(nameof(DashboardViewModel.CountModeLabel)),
                countMode,
            } },
            new FlexLayout {
                Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap,
                Children = {
                    CreateCard("Findings", "Overall Vulnerabilities",
                        nameof(DashboardViewModel.PrimaryFindings), null, nameof(DashboardViewModel.SubFindings)),
                    CreateCard("Hosts", "Hosts",
                        nameof(DashboardViewModel.TotalHosts)),
                    CreateCard("Severity1", "Critical",
                        nameof(DashboardViewModel.PrimaryCritical), nameof(DashboardViewModel.SevLabel1), nameof(DashboardViewModel.SubCritical)),
                    CreateCard("Severity2", "High",
                        nameof(DashboardViewModel.PrimaryHigh), nameof(DashboardViewModel.SevLabel2), nameof(DashboardViewModel.SubHigh)),
                    CreateCard("Severity3", "Medium",
                        nameof(DashboardViewModel.PrimaryMedium), nameof(DashboardViewModel.SevLabel3), nameof(DashboardViewModel.SubMedium)),
                    CreateCard("Severity4", "Low",
                        nameof(DashboardViewModel.PrimaryLow), nameof(DashboardViewModel.SevLabel4), nameof(DashboardViewModel.SubLow)),
                    CreateCard("Exploitable", "Exploitable",
                        nameof(DashboardViewModel.PrimaryExploitable), null, nameof(DashboardViewModel.SubExploitable)),
                    CreateCard("Kev", "KEV",
                        nameof(DashboardViewModel.PrimaryKev), null, nameof(DashboardViewModel.SubKev)),
                    CreateCard("LikelyExploited", "Likely Exploited",
                        nameof(DashboardViewModel.PrimaryLikelyExploited), null, nameof(DashboardViewModel.SubLikelyExploited)),
                    CreateCard("Eol", "EOL or Outdated",
                        nameof(DashboardViewModel.PrimaryEol)),
                    CreateCard("SoftwareList", "Software List",
                        nameof(DashboardViewModel.SoftwareListValue), null, nameof(DashboardViewModel.SoftwareListDetail)),
                    CreateCard("PortsList", "Ports List",
                        nameof(DashboardViewModel.PortsListValue), null, nameof(DashboardViewModel.PortsListDetail)),
                },
            },
        } };
    }

    /// <summary>
    /// The key serves both as the command parameter and as the AutomationId suffix. For example,
    /// "Kev" gives the card the AutomationId "CardKev" and hands "Kev" to OpenCardCommand. When
    /// both optional paths are null, as for Hosts, the card shows only its title and primary value.
    /// </summary>
    private static View CreateCard(string key, string title, string primaryPath, string? sevLabelPath = null, string? subPath = null)
    {
        var tap = new TapGestureRecognizer { CommandParameter = key };
        // The command is bound by path rather than set directly, so it resolves once the
        // recognizer is attached to the card and the card sits under the page's context.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DashboardViewModel.OpenCardCommand));

        var layout = new VerticalStackLayout { Children = {
            new Label { Text = title, StyleClass = new[] { "MutedLabel" } },
            CreateBoundLabel(primaryPath),
        } };
        // The severity label, when present, is added before the sub count, so card lines read
        // title, value, label, sub count.
        if (sevLabelPath != null)
            layout.Children.Add(CreateBoundLabel(sevLabelPath));
        if (subPath != null)
            layout.Children.Add(CreateBoundLabel(subPath));

        var card = new Border { Content = layout, AutomationId = "Card" + key };
        card.GestureRecognizers.Add(tap);
        return card;
    }

    /// <summary>
    /// Text is bound with the default mode and no converter, so non-string view-model values are
    /// shown through the binding's default conversion.
    /// </summary>
    private static Label CreateBoundLabel(string path)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, path);
        return label;
    }
}
