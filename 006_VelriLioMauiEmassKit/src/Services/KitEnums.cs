namespace VelriLio.Maui.EmassKit.Services;

/// <summary>The component template a POA&amp;M workbook follows.</summary>
public enum PoamTemplate
{
    Unknown = 0,
    Navy,
    Army,
    AirForce,
    UsArmy = Army,
}

/// <summary>How near an item's milestones are to their dates.</summary>
public enum MilestoneUrgency
{
    None,
    NoDate,
    Expiring,
    Expired,
}

/// <summary>What kind of problem a validation issue is.</summary>
public enum PoamIssueKind
{
    MissingRequired,
    Advisory,
    InvalidValue,
    CompletionRequired,
}

/// <summary>A project-check line's level, least severe first.</summary>
public enum ProjectCheckLevel
{
    Ok,
    Info,
    Warning,
    Error,
}

/// <summary>Which identifier a Security Checks entry matched a checklist row on.</summary>
public enum SecurityCheckMatchKind
{
    VulnId,
    StigId,
    RuleIdExact,
    RuleIdOlderRevision,
}
