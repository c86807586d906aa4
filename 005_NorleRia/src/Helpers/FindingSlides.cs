/*
 * Describes a findings slide the user can edit: which columns to show, filter rules joined under
 * MatchAll, grouping with per-column aggregates, a two-level sort, and page layout and font
 * settings. FindingFilterRule pairs a column with an operator and a value, and Operators supplies
 * a label for each operator. Default and FindingsSummary build ready-made definitions, and Clone
 * makes an independent copy through a JSON round trip.
 */
using System.Text.Json;

namespace NorleRia.Helpers;

public sealed class FindingFilterRule
{
    public string Column { get; set; } = string.Empty;
    public FindingFilterOperator Operator { get; set; }
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// Operators is static, so all rules share it and System.Text.Json leaves it out of a rule's
    /// serialized form.
    /// </summary>
    public static readonly IReadOnlyList<(FindingFilterOperator Operator, string Label)> Operators =
    [
        (FindingFilterOperator.Is, "is"),
        (FindingFilterOperator.IsNot, "is not"),
        (FindingFilterOperator.Contains, "contains"),
        (FindingFilterOperator.DoesNotContain, "does not contain"),
        (FindingFilterOperator.StartsWith, "starts with"),
        (FindingFilterOperator.IsBlank, "is blank"),
        (FindingFilterOperator.IsNotBlank, "is not blank"),
        (FindingFilterOperator.AtLeast, "is at least"),
        (FindingFilterOperator.AtMost, "is at most"),
    ];

    /// <summary>
    /// The two blank tests ignore Value; every other operator needs one.
    /// </summary>
    public bool NeedsValue => this.Operator is not (FindingFilterOperator.IsBlank or FindingFilterOperator.IsNotBlank);
}

/// <summary>
/// One slide of findings.
/// </summary>
public sealed class FindingSlideDefinition
{
    public string Name { get; set; } = string.Empty;
    public List<string> Columns { get; set; } = [];
    public List<FindingFilterRule> Filters { get; set; } = [];
    public bool MatchAll { get; set; } = true;
    public string SortColumn { get; set; } = string.Empty;
    public bool SortDescending { get; set; }
    public string ThenSortColumn { get; set; } = string.Empty;
    public bool ThenSortDescending { get; set; }
    public string Title { get; set; } = string.Empty;
    public bool Widescreen { get; set; } = true;
    public double MarginTop { get; set; } = 1;
    public double MarginBottom { get; set; } = .5;
    public double MarginLeft { get; set; } = .5;
    public double MarginRight { get; set; } = .5;
    public string FontName { get; set; } = "Calibri";
    public double FontSize { get; set; } = 10;
    public double MinFontSize { get; set; } = 8;
    public bool ShowPageNumbers { get; set; } = true;
    public List<string> GroupBy { get; set; } = [];
    /// <summary>
    /// Keys are column names; a column without an entry is read as FindingAggregate.Values through
    /// AggregateOf.
    /// </summary>
    public Dictionary<string, FindingAggregate> Aggregates { get; set; } = [];
    public bool SummarySlide { get; set; }
    public int ListLimit { get; set; } = 10;
    public bool ColorSeverity { get; set; }

    public FindingAggregate AggregateOf(string column) => this.Aggregates.TryGetValue(column, out var aggregate) ? aggregate : FindingAggregate.Values;

    /// <summary>
    /// The JSON round trip creates new lists, filter rules and a new dictionary, so editing the
    /// copy leaves this definition unchanged. Only the public settable properties are carried over,
    /// and the null-forgiving operator relies on freshly serialized output deserializing to an
    /// object.
    /// </summary>
    public FindingSlideDefinition Clone() => JsonSerializer.Deserialize<FindingSlideDefinition>(JsonSerializer.Serialize(this))!;

    /// <summary>The slide the app has always made.</summary>
    public static FindingSlideDefinition Default() => new()
    {
        Columns = ["Hostname", "Host IP", "PluginIDNoURL", "Plugin Name", "Calculated Severity"],
        SortColumn = "Calculated Severity",
        SortDescending = true,
        Title = "Findings",
    };

    /// <summary>
    /// A suggestion rather than the application default: one row per plugin, from Low severity up.
    /// </summary>
    public static FindingSlideDefinition FindingsSummary(string severityColumn) => new()
    {
        Name = "Findings Summary",
        Title = "Findings Summary",
        Columns = [severityColumn, "PluginIDNoURL", "Plugin Name", "Host Count", "Finding Count"],
        GroupBy = ["PluginIDNoURL"],
        Aggregates = new Dictionary<string, FindingAggregate> { [severityColumn] = FindingAggregate.Highest },
        Filters = [new FindingFilterRule { Column = severityColumn, Operator = FindingFilterOperator.AtLeast, Value = "Low" }],
        SortColumn = severityColumn,
        SortDescending = true,
        ThenSortColumn = "Finding Count",
        ThenSortDescending = true,
        SummarySlide = true,
        ColorSeverity = true,
    };
}
