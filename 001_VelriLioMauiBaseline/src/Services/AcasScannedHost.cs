namespace VelriLio.Maui.Baseline.Services;

/// <summary>
/// One host as an ACAS scan reports it — the identifiers a baseline entry can be
/// matched against.
/// </summary>
public sealed class AcasScannedHost
{
    /// <summary>
    /// Empty by default rather than null, though AcasAddScreening still guards against null.
    /// </summary>
    public string Hostname { get; set; } = "";

    public string Ip { get; set; } = "";

    /// <summary>IEEE 802 address; a scan can report several.</summary>
    public string Mac { get; set; } = "";

    public string Fqdn { get; set; } = "";

    public string Os { get; set; } = "";

    /// <summary>Whether the scan used credentials.</summary>
    public bool? Credentialed { get; set; }

    /// <summary>Whether the scan completed cleanly.</summary>
    public bool? GoodStatus { get; set; }
}
