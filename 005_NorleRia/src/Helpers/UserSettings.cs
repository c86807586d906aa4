/*
 * Mutable option properties, each snapshot property building a fresh immutable record from their
 * current values. A caller that reads Severity or BusinessRules once keeps fixed values even if
 * the properties change afterwards.
 */
namespace NorleRia.Helpers;

/// <summary>
/// The runtime copy of the options the data layer reads, kept in step by SettingsService.
/// The snapshots are taken when read, so a parse works on one consistent set of values.
/// </summary>
public sealed class UserSettings
{
    // --- Severity -------------------------------------------------------------
    public bool UseDodSeverity { get; set; }
    public bool SeverityCvssOverridesNessus { get; set; }
    public bool SeverityTreatVeryHighAsHigh { get; set; }
    public SeverityStigUsage StigUsage { get; set; } = SeverityStigUsage.SupportStig;
    public bool SeverityUseCatLabels { get; set; }

    // --- Business rules -------------------------------------------------------
    public bool RequireAllPorts { get; set; }
    /// <summary>
    /// Each day limit has its own Enabled flag, so a configured count is kept while the limit is
    /// off; BusinessRules passes null for a disabled limit, which Evaluate skips.
    /// </summary>
    public bool MaxScanAgeEnabled { get; set; }
    /// <summary>
    /// Until set, the scan-age limit holds 90 days and the gap limit 5, but both start disabled;
    /// credentialed hosts are required and STIG support is on by default.
    /// </summary>
    public int MaxScanAgeDays { get; set; } = 90;
    public bool MaxScanPluginGapEnabled { get; set; }
    public int MaxScanPluginGapDays { get; set; } = 5;
    public bool RequireCredentialed { get; set; } = true;
    public bool RequireGoodStatus { get; set; }
    public bool RequirePluginAttributes { get; set; }

    // --- POA&M aging ----------------------------------------------------------
    public bool PoamAgingEnabled { get; set; }
    public int PoamAgingVeryHighDays { get; set; }
    public int PoamAgingHighDays { get; set; }
    public int PoamAgingModerateDays { get; set; }
    public int PoamAgingLowDays { get; set; }
    public bool PoamAgingFromFirstIdentified { get; set; }

    // --- Grouping and links ---------------------------------------------------
    public bool AggregateHostsFirst { get; set; }
    /// <summary>
    /// Grouping appends Environment.NewLine when GroupSeparatorAddReturn is set, so ", " becomes a
    /// comma and space followed by a line break.
    /// </summary>
    public string GroupSeparatorCharacter { get; set; } = ", ";
    public bool GroupSeparatorAddReturn { get; set; }
    public string EmassBaseUrl { get; set; } = string.Empty;

    public SeverityOptions Severity => new(UseDodSeverity, SeverityCvssOverridesNessus,
        SeverityTreatVeryHighAsHigh, StigUsage, SeverityUseCatLabels);

    /// <summary>
    /// A day count reaches the record only when its flag is on, e.g. MaxScanAgeEnabled false with
    /// 90 days gives MaxScanAgeDays null.
    /// </summary>
    public BusinessRuleOptions BusinessRules => new(RequireAllPorts,
        MaxScanAgeEnabled ? MaxScanAgeDays : null, MaxScanPluginGapEnabled ? MaxScanPluginGapDays : null,
        RequireCredentialed, RequireGoodStatus, RequirePluginAttributes);

    public PoamAgingOptions PoamAging => new(PoamAgingEnabled, PoamAgingVeryHighDays, PoamAgingHighDays,
        PoamAgingModerateDays, PoamAgingLowDays, PoamAgingFromFirstIdentified);

    public GroupingOptions Grouping =>
        new(GroupSeparatorCharacter + (GroupSeparatorAddReturn ? Environment.NewLine : ""));
}
