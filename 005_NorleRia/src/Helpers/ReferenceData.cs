/*
 * Data shapes for reference metadata and remediation reporting. ReferenceMeta maps JSON source
 * details and formats them into one summary line. The remediation classes carry precomputed
 * per-severity, per-month and overall figures, several of them already formatted as strings for
 * display.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace NorleRia.Helpers;

// Where the editorial metadata lives and how it got there.
public sealed class ReferenceMeta
{
    [JsonPropertyName("source")] public string Source { get; set; } = string.Empty;
    [JsonPropertyName("version")] public string Version { get; set; } = string.Empty;
    [JsonPropertyName("date")] public string Date { get; set; } = string.Empty;
    [JsonPropertyName("count")] public int Count { get; set; }

    // e.g. "CISA KEV catalog v2026.05.30 · 2026-05-30 · 1,589 entries"
    public string Summary()
    {
        // Keeps only the first 10 characters, so a full timestamp shows as its date part; shorter
        // values pass through unchanged.
        var date = Date.Length >= 10 ? Date[..10] : Date;
        // A blank version is dropped together with its leading space, leaving "Source · date ·
        // count entries".
        var ver = string.IsNullOrWhiteSpace(Version) ? "" : $" {Version}";
        // N0 groups thousands using the current culture and shows no decimals.
        return $"{Source}{ver} · {date} · {Count:N0} entries";
    }
}

// One severity's remediation metrics.
public sealed class RemediationSeverityRow
{
    public string Severity { get; set; } = "";
    public int? DeadlineDays { get; set; }
    public int Fixed { get; set; }
    public int Open { get; set; }
    public int Overdue { get; set; }
    /// <summary>
    /// These text fields default to a dash, so a row that is never filled in still shows a value.
    /// </summary>
    public string OnTime { get; set; } = "—";
    public string MedianDays { get; set; } = "—";
    public string P90Days { get; set; } = "—";
    public bool IsTotalRow { get; set; }
}

// One month in the new-vs-fixed trend, with pre-scaled bar widths.
public sealed class MonthFlow
{
    public string Month { get; set; } = "";
    public int New { get; set; }
    public int Fixed { get; set; }
    /// <summary>
    /// Only positive differences get a "+"; zero and negative ones use plain ToString. For example,
    /// New 5 and Fixed 2 give "+3", New 2 and Fixed 5 give "-3", and equal values give "0".
    /// </summary>
    public string Net => (New - Fixed) > 0 ? "+" + (New - Fixed) : (New - Fixed).ToString();
    public double NewWidth { get; set; }
    public double FixedWidth { get; set; }
}

// Display-ready remediation history.
public sealed class RemediationSummary
{
    /// <summary>
    /// This is one shared instance. Its lists are get-only but still mutable, so anything added to
    /// them is seen everywhere Empty is used.
    /// </summary>
    public static readonly RemediationSummary Empty = new();

    public bool HasHistory { get; set; }
    public int Overdue { get; set; }
    public int Open { get; set; }
    public int? MedianFixDays90 { get; set; }
    public int FixedLast90 { get; set; }
    public int? OnTimePercent { get; set; }
    public int FixedTotal { get; set; }
    public int Recurred { get; set; }
    public int Intermittent { get; set; }
    public int? RegressionPercent { get; set; }
    /// <summary>
    /// The collections are created with the object and cannot be replaced, so they are never null.
    /// </summary>
    public List<RemediationSeverityRow> BySeverity { get; } = new();
    public List<AgingRow> Backlog { get; } = new();
    public List<MonthFlow> Months { get; } = new();
}
