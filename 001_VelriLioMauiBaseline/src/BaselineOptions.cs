using System;
using System.Collections.Generic;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline;

/// <summary>
/// Host-supplied capability bag for optional BaselineModule features. Each
/// host wires only the providers it actually has data for.
/// </summary>
public sealed class BaselineOptions
{
    /// <summary>When false, suppresses the CKL/eMASS editor surface.</summary>
    public bool EnableCklFeatures { get; set; } = true;

    /// <summary>When false, suppresses STIG-library / benchmark pickers.</summary>
    public bool EnableStigLibraryFeatures { get; set; } = true;

    /// <summary>When false, suppresses SCAP enrichment.</summary>
    public bool EnableScapFeatures { get; set; } = true;

    /// <summary>
    /// Optional ACAS / inventory-scan provider factories. Leave null to keep
    /// the empty implementations registered by the module's TryAdd defaults.
    /// </summary>
    public Func<IServiceProvider, IAcasDataProvider>? AcasProviderFactory { get; set; }
    /// <summary>
    /// Same rule as the ACAS factory: when set, UseBaseline registers it ahead of the empty
    /// default, so the TryAdd fallback is skipped.
    /// </summary>
    public Func<IServiceProvider, IInventoryScanProvider>? InventoryScanProviderFactory { get; set; }

    /// <summary>
    /// Host's preference-mirror closures. Null = no mirror in host.
    /// </summary>
    public Func<string, bool>?    HostListMirrorGet { get; set; }
    /// <summary>
    /// Paired with HostListMirrorGet; both take a string key and a bool value, and either may be
    /// null independently.
    /// </summary>
    public Action<string, bool>?  HostListMirrorSet { get; set; }

    /// <summary>
    /// Resolves a <c>V-XXXX</c> rule ID to its catalog entry.
    /// </summary>
    public Func<string, ExceptionFindingInfo?>? FindingLookup { get; set; }

    /// <summary>
    /// Optional host source for the exception-add editor's Finding ID
    /// picker. Evaluated lazily so the host can keep the underlying
    /// catalog up to date without rebuilding BaselineOptions.
    /// </summary>
    public Func<IReadOnlyList<ExceptionFindingOption>>? FindingCatalog { get; set; }
}

/// <summary>
/// Plugin metadata for one STIG rule.
/// </summary>
public sealed record ExceptionFindingInfo(string DodSeverity, string PluginName, string PluginOutput);

/// <summary>
/// One catalog entry for the exception-add Finding ID picker.
/// </summary>
public sealed record ExceptionFindingOption(string Id, string Name, string Severity);
