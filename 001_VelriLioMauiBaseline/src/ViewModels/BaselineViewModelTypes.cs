namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>A field the Update form can change.</summary>
public enum BaselineField
{
    Hostname,
    Ip,
    Mac,
    Fqdn,
    TargetComment,
    AssetType,
    Os,
    Manufacturer,
    Model,
    Firmware,
    Location,
    IaEnabled,
    Nsa,
    Virtual,
    WebOrDb,
    Site,
    Instance,
}

/// <summary>A status chip's state.</summary>
public enum StatusChipState
{
    Ok,
    Issue,
    NotConnected,
}

/// <summary>How a bulk-update field collects its value.</summary>
public enum BulkFieldKind
{
    Text,
    Combo,
    Bool,
    Date,
}

/// <summary>One finding offered by the Add Exception picker.</summary>
public sealed record ExceptionCandidateRow(string Id, string Name, string Severity);
