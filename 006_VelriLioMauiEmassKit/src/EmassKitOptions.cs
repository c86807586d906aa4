using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit;

/// <summary>Everything a host configures when registering the kit
/// (<c>builder.UseStigEmassKit(options =&gt; …)</c>).</summary>
public sealed class EmassKitOptions
{
    /// <summary>Identifies the system being worked. Generic by default; a host registers its
    /// own name.</summary>
    public string SystemName { get; set; } = "SystemName";

    /// <summary>eMASS system id. Default: "eMASSID".</summary>
    public string EmassSystemId { get; set; } = "eMASSID";

    /// <summary>The eMASS instance base URL.</summary>
    public string EmassBaseUrl { get; set; }

    /// <summary>Whether to use the Rev. 5 AP.</summary>
    public bool UseRev5Ap { get; set; }

    /// <summary>Optional checklist data provider. When null (the default), the kit
    /// registers a <see cref="NullChecklistDataProvider"/>.</summary>
    public IChecklistDataProvider ChecklistProvider { get; set; }

    /// <summary>Factory form of <see cref="ChecklistProvider"/>.</summary>
    public Func<IServiceProvider, IChecklistDataProvider> ChecklistProviderFactory { get; set; }

    /// <summary>Platform file-dialog seam the kit resolves as its service. Leave null to let the
    /// kit register its own <see cref="VelriLio.Maui.EmassKit.Services.FileDialogService"/>.</summary>
    public Func<IServiceProvider, IFileDialogService> FileDialogServiceFactory { get; set; }

    /// <summary>Opens the host's business-rules page.</summary>
    public Action OpenBusinessRules { get; set; }

    /// <summary>Returns the operator's remediation plan for a finding's text.</summary>
    public Func<string, RemediationPlanEntryInfo> RemediationLookup { get; set; }

    /// <summary>Returns the scan-gap status.</summary>
    public Func<PoamScanGap> ScanGapLookup { get; set; }

    /// <summary>Returns the hosts a scanner report covered.</summary>
    public Func<IReadOnlyList<ScannedHost>> ScannedHostsLookup { get; set; }
}

/// <summary>The scan status of one finding.</summary>
/// <param name="Applicable">Whether scan coverage applies.</param>
/// <param name="Count">The number of scanner reports for the finding.</param>
/// <param name="Detail">The detail text.</param>
public sealed record PoamScanGap(bool Applicable, int Count, string Detail);

/// <summary>One host of a scanner report. A host counts only when both properties hold
/// (<see cref="Trustworthy"/>).</summary>
/// <param name="Name">The host as the scanner labels it.</param>
/// <param name="Credentialed"><c>true</c> for a credentialed report.</param>
/// <param name="GoodStatus"><c>true</c> for a good scan status.</param>
public sealed record ScannedHost(string Name, bool Credentialed, bool GoodStatus)
{
    /// <summary>Credentialed AND a good scan status — the only host that counts.</summary>
    public bool Trustworthy => Credentialed && GoodStatus;

    /// <summary>Why the host fails the audit, or <c>""</c> when it counts.</summary>
    public string Problem => (Credentialed, GoodStatus) switch
    {
        (false, false) => "not credentialed, scan not good",
        (false, true)  => "not credentialed",
        (true, false)  => "scan not good",
        _              => "",
    };
}
