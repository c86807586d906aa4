using CommunityToolkit.Mvvm.ComponentModel;
using NavigationService = NorleRia.Services.NavigationService;
using NavigationTarget = NorleRia.Services.NavigationTarget;
using NorleRia.Helpers;
using Nav = NorleRia.Services.Navigation;

namespace NorleRia.ViewModels;

/// <summary>
/// Backs DashboardPage. Drives the hero stat band, severity cards (primary
/// count + subline rows), and progress tiles. Severity colors come from
/// AppTheme via converters, not from fields here.
/// </summary>
public partial class DashboardViewModel : BaseViewModel
{
    // ── Page title ──
    [ObservableProperty]
    public partial string ProjectName { get; set; }

    // ── Hero stat band ─────────────────────────────────────────
    [ObservableProperty]
    public partial int TotalHosts { get; set; }

    /// <summary>
    /// Whole-number percentage of hosts scanned with credentials, so the hero shows it without any
    /// formatting step here.
    /// </summary>
    [ObservableProperty]
    public partial int CredentialedPercent { get; set; }

    [ObservableProperty]
    public partial int TotalIAVMs { get; set; }

    // Dates kept as DateTime? so the hero can bind `.Text` to a
    // date converter without stamp parsing here.
    [ObservableProperty]
    public partial DateTime? ScanDate { get; set; }

    /// <summary>
    /// Null when no eMASS fetch has happened, so the converter can show a placeholder instead of a
    /// default date.
    /// </summary>
    [ObservableProperty]
    public partial DateTime? EmassFetchDate { get; set; }

    // ── Severity cards ──
    // Primary number binds directly to these counts; sublines bind to the
    // preformatted strings below. EPSS also carries a List<EpssRow> for
    // its per-bucket rows.
    [ObservableProperty]
    public partial int PrimaryFindings { get; set; }
    [ObservableProperty]
    public partial string SubFindings { get; set; }

    [ObservableProperty]
    public partial int PrimaryCritical { get; set; }
    [ObservableProperty]
    public partial string SubCritical { get; set; }

    [ObservableProperty]
    public partial int PrimaryHigh { get; set; }
    [ObservableProperty]
    public partial string SubHigh { get; set; }

    [ObservableProperty]
    public partial int PrimaryMedium { get; set; }
    [ObservableProperty]
    public partial string SubMedium { get; set; }

    [ObservableProperty]
    public partial int PrimaryLow { get; set; }
    [ObservableProperty]
    public partial string SubLow { get; set; }

    /// <summary>
    /// Label text for the four severity cards is bound from here rather than fixed in XAML, so the
    /// card titles can change without touching the page.
    /// </summary>
    [ObservableProperty]
    public partial string SevLabel1 { get; set; }
    [ObservableProperty]
    public partial string SevLabel2 { get; set; }
    [ObservableProperty]
    public partial string SevLabel3 { get; set; }
    [ObservableProperty]
    public partial string SevLabel4 { get; set; }

    [ObservableProperty]
    public partial int PrimaryExploitable { get; set; }
    [ObservableProperty]
    public partial string SubExploitable { get; set; }

    [ObservableProperty]
    public partial int PrimaryKev { get; set; }
    [ObservableProperty]
    public partial string SubKev { get; set; }

    [ObservableProperty]
    public partial int PrimaryEol { get; set; }
    [ObservableProperty]
    public partial string SubEol { get; set; }

    /// <summary>
    /// Held as a whole number, so any fractional average age is dropped before it reaches the card.
    /// </summary>
    [ObservableProperty]
    public partial int PrimaryAvgAge { get; set; }
    [ObservableProperty]
    public partial string SubAvgAge { get; set; }

    [ObservableProperty]
    public partial int PrimaryLikelyExploited { get; set; }
    [ObservableProperty]
    public partial string SubLikelyExploited { get; set; }

    /// <summary>
    /// Replace the whole list to refresh the rows; changing items in place raises no property
    /// change, so the bound view keeps the old rows.
    /// </summary>
    [ObservableProperty]
    public partial List<EpssRow> EpssRows { get; set; }

    // ── Remediation tracking section ──
    //
    // Tile icons / colors are hardcoded in the XAML and don't change —
    // only the values below are set from code.

    [ObservableProperty]
    public partial bool HasRemediationHistory { get; set; }

    /// <summary>
    /// These tiles carry preformatted strings rather than numbers, so the text for a missing metric
    /// is decided in code rather than by a converter.
    /// </summary>
    [ObservableProperty]
    public partial string RemediationTitle { get; set; }

    [ObservableProperty]
    public partial string RemediationDetail { get; set; }

    [ObservableProperty]
    public partial string OverdueValue { get; set; }

    [ObservableProperty]
    public partial string OverdueSub { get; set; }

    [ObservableProperty]
    public partial string MedianFixValue { get; set; }

    [ObservableProperty]
    public partial string MedianFixSub { get; set; }

    /// <summary>
    /// Unlike the other tiles, on-time has no subline property, so its tile shows the value alone.
    /// </summary>
    [ObservableProperty]
    public partial string OnTimeValue { get; set; }

    // ── Actions ────────────────────────────────────────────────

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    void NavAssets() => Nav.Go(NavigationTarget.Assets);
    /// <summary>
    /// Each shortcut only hands a target to Nav.Go; any page state or filtering is left to the
    /// navigation layer.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    void NavStigFindings() => Nav.Go(NavigationTarget.StigFindings);
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    void NavVulnFindings() => Nav.Go(NavigationTarget.VulnFindings);
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    void NavRemediationPlan() => Nav.Go(NavigationTarget.RemediationPlan);
}
