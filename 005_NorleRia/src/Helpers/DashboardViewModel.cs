using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using NorleRia.Services;

namespace NorleRia.Helpers;

/// <summary>One legend-colored segment for the donut and the severity bars.</summary>
public sealed class ChartSegment
{
    public string Label { get; set; } = "";
    public int Value { get; set; }
}

/// <summary>One row of the plugin age-&amp;-exposure table (rows + a totals row per severity), bucketed by days.</summary>
public sealed class AgingRow
{
    /// <summary>
    /// Rows run from "Critical" down to "Info"; the row with IsTotalRow set holds the column sums.
    /// </summary>
    public string Severity { get; set; } = "";   // "Critical" … "Info", plus a total row
    /// <summary>
    /// Each Days column counts findings in its age bucket, DaysOver counts those older than 180
    /// days, and Total is the row's sum.
    /// </summary>
    public int Days7 { get; set; }
    public int Days14 { get; set; }
    public int Days21 { get; set; }
    public int Days30 { get; set; }
    public int Days60 { get; set; }
    public int Days90 { get; set; }
    public int Days180 { get; set; }
    public int DaysOver { get; set; }
    public int Total { get; set; }
    public bool IsTotalRow { get; set; }
}

/// <summary>One row of the EPSS likelihood table.</summary>
public sealed class EpssRow
{
    public string Severity { get; set; } = "";   // includes a total row
    /// <summary>
    /// Columns split findings by EPSS probability band; NoScore counts findings with no EPSS value,
    /// so it is kept apart from Under1.
    /// </summary>
    public int Under1 { get; set; }
    public int Under10 { get; set; }
    public int Under50 { get; set; }
    public int Over50 { get; set; }
    public int NoScore { get; set; }
    public int Total { get; set; }
    public bool IsTotalRow { get; set; }
}

/// <summary>A ranked plugin finding (plugin, name, severity, affected hosts).</summary>
public sealed class TopFinding
{
    /// <summary>
    /// Rank is a display string rather than a number, so the view shows it exactly as given.
    /// </summary>
    public string Rank { get; set; } = "";
    public string PluginId { get; set; } = "";
    public string Name { get; set; } = "";
    public string Severity { get; set; } = "";
    public int Hosts { get; set; }
}

/// <summary>A ranked host — critical/high counts plus a detail line.</summary>
public sealed class TopHost
{
    public string Rank { get; set; } = "";
    public string Host { get; set; } = "";
    public int Critical { get; set; }
    public int High { get; set; }
    public int Total { get; set; }
    public string Detail { get; set; } = "";
}

/// <summary>Per-metrics tile set for one mode (Occurrences is occurrence-count, Plugins is plugin-count).</summary>
public sealed class ModeMetrics
{
    /// <summary>
    /// The same field set is filled once per mode; in Plugins mode each plugin counts once, however
    /// many hosts it affects.
    /// </summary>
    public int Total { get; set; }
    public int Critical { get; set; }
    public int High { get; set; }
    public int Medium { get; set; }
    public int Low { get; set; }
    public int Info { get; set; }
    public int Exploitable { get; set; }
    public int Kev { get; set; }
    public int Eol { get; set; }
    public int LikelyExploited { get; set; }
    public int AvgAgeDays { get; set; }
    public List<ChartSegment> NessusSeverity { get; } = new();
    // DoD-priority tallies; the labels below carry the display names.
    public int DodTier1 { get; set; }
    public int DodTier2 { get; set; }
    public int DodTier3 { get; set; }
    public int DodTier4 { get; set; }
    /// <summary>
    /// Display names for DodTier1 to DodTier4, in that order; the array index pairs with the tier
    /// number minus one.
    /// </summary>
    public string[] DodTierLabels { get; set; } = new[] { "Very High", "High", "Moderate", "Low" };
    public List<ChartSegment> DodSeverity { get; } = new();
    public List<AgingRow> Aging { get; } = new();
    public List<EpssRow> Epss { get; } = new();
}

/// <summary>
/// Every metric the dashboard needs, computed once per selected inventory.
/// </summary>
public sealed class DashboardSummary
{
    public int TotalHosts { get; set; }
    /// <summary>
    /// A whole-number percentage of scanned hosts that were credentialed.
    /// </summary>
    public int CredentialedPercent { get; set; }   // 0-100
    public int AssetHostCount { get; set; }
    public int AssetHostsWithCritical { get; set; }
    // Patching-view facts over the Critical/High top band at distinct-plugin scope.
    public int PatchUniquePlugins { get; set; }
    public int PatchCriticalHighPlugins { get; set; }
    public int PatchOldestDays { get; set; }          // days since the oldest unique critical/high finding
    public int PatchTotalFindings { get; set; }
    public int PatchCritical { get; set; }
    public int PatchHigh { get; set; }
    public int PatchMedium { get; set; }
    public int PatchLow { get; set; }
    // Scan-health counts (good/bad/other host split + credentialing).
    public int ScanHostCount { get; set; }
    public int ScanGood { get; set; }
    public int ScanBad { get; set; }
    public int ScanOther { get; set; }
    public int ScanCredentialed { get; set; }
    public int ScanNonCredentialed { get; set; }
    /// <summary>
    /// The two modes are kept side by side so the dashboard can switch between them without
    /// recomputing.
    /// </summary>
    public ModeMetrics ByOccurrence { get; set; } = new();
    public ModeMetrics ByPlugin { get; set; } = new();
    public List<TopFinding> TopFindings { get; } = new();
    public List<TopHost> TopHosts { get; } = new();

    // The Summary tab's "Asset Host" line; "—" when there is none.
    public string AssetTopHost { get; set; } = "—";
}
