namespace NorleRia.Helpers;

/// <summary>How a STIG severity on a finding takes part in its calculated severity.</summary>
public enum SeverityStigUsage
{
    /// <summary>STIG severities are not read.</summary>
    Ignore = 0,
    /// <summary>A STIG severity, where a finding has one, decides the DoD severity.</summary>
    SupportStig = 1,
}

/// <summary>The severity options, as one snapshot for a parse or a recompute.</summary>
public sealed record SeverityOptions(
    bool UseDodSeverity,
    bool CvssOverridesNessus,
    bool TreatVeryHighAsHigh,
    SeverityStigUsage StigUsage,
    bool UseCatLabels);

/// <summary>The business rules a scan file is assessed against; a null day limit is off.</summary>
public sealed record BusinessRuleOptions(
    bool RequireAllPorts,
    int? MaxScanAgeDays,
    int? MaxScanPluginGapDays,
    bool RequireCredentialed,
    bool RequireGoodStatus,
    bool RequirePluginAttributes);

/// <summary>The POA&amp;M aging thresholds, in days per DoD severity.</summary>
public sealed record PoamAgingOptions(
    bool Enabled,
    int VeryHighDays,
    int HighDays,
    int ModerateDays,
    int LowDays,
    bool FromFirstIdentified);

/// <summary>How grouped values are joined in one cell.</summary>
public sealed record GroupingOptions(string Separator);
