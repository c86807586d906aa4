/*
 * Holds the data a remediation summary view shows, plus metadata for a bundled reference snapshot
 * read from JSON through the attribute names.
 */
using System.Text.Json.Serialization;

namespace NorleRia.Helpers;

/// <summary>Metadata for a bundled reference snapshot (STIGs or CCIs&lt;-&gt;NIST).</summary>
public sealed class ReferenceMeta
{
    [JsonPropertyName("source")] public string Source { get; set; } = string.Empty;
    [JsonPropertyName("version")] public string Version { get; set; } = string.Empty;
    [JsonPropertyName("date")] public string Date { get; set; } = string.Empty;
    [JsonPropertyName("count")] public int Count { get; set; }

    /// <summary>
    /// Omits the version when blank, keeps only the first ten characters of the date and groups the
    /// count's digits, so 1234 shows as "1,234" under an English culture.
    /// </summary>
    public string Summary() =>
        $"{Source}{(string.IsNullOrWhiteSpace(Version) ? "" : " " + Version)} · {(Date.Length >= 10 ? Date[..10] : Date)} · {Count:N0} entries";
}

/// <summary>One row of the by-severity remediation rollup.</summary>
public sealed class RemediationSeverityRow
{
    public string Severity { get; set; } = "";
    public int? DeadlineDays { get; set; }
    public int Open { get; set; }
    public int Overdue { get; set; }
    /// <summary>
    /// Text cells default to an em dash, which is shown when no value is set.
    /// </summary>
    public string OnTime { get; set; } = "—";
    public int Fixed { get; set; }
    public string MedianDays { get; set; } = "—";
    public string P90Days { get; set; } = "—";
    public bool IsTotalRow { get; set; }
}

/// <summary>One month column of the open-vs-fixed flow.</summary>
public sealed class MonthFlow
{
    public string Month { get; set; } = "";
    public int New { get; set; }
    public int Fixed { get; set; }
    public double NewWidth { get; set; }
    public double FixedWidth { get; set; }
    /// <summary>
    /// Only a positive difference gets a plus sign: New 5 and Fixed 2 give "+3", 2 and 5 give "-3",
    /// and equal counts give "0".
    /// </summary>
    public string Net => (New - Fixed) > 0 ? "+" + (New - Fixed) : (New - Fixed).ToString();
}

/// <summary>Everything the Summary tab renders.</summary>
public sealed class RemediationSummary
{
    public List<RemediationSeverityRow> BySeverity { get; } = new();
    public List<AgingRow> Backlog { get; } = new();
    public List<MonthFlow> Months { get; } = new();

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
    /// A single shared instance, so its lists are the same objects for every reader.
    /// </summary>
    public static readonly RemediationSummary Empty = new();
}
