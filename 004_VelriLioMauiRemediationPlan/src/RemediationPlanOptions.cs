/*
 * Holds settings a host passes to the kit's builder extension; the factory delegates receive the
 * app's service provider when first resolved.
 */
using System;
using VelriLio.Maui.RemediationPlan.Abstractions;

namespace VelriLio.Maui.RemediationPlan;

public sealed class RemediationPlanOptions
{
    public IVulnerabilityDataProvider? VulnerabilityProvider { get; set; }

    /// <summary>
    /// Used instead of VulnerabilityProvider whenever both are set.
    /// </summary>
    public Func<IServiceProvider, IVulnerabilityDataProvider>? VulnerabilityProviderFactory { get; set; }

    public Func<IServiceProvider, IRemediationPlanDialogService>? DialogServiceFactory { get; set; }

    public string? DefaultUpdatedBy { get; set; }

    public bool EnableVulnerabilityEnrichment { get; set; } = true;

    /// <summary>
    /// Maps a string key to label and value pairs, or to null.
    /// </summary>
    public Func<string, System.Collections.Generic.IReadOnlyList<System.Collections.Generic.KeyValuePair<string, string>>?>? VulnerabilityDetailLookup { get; set; }

    public Func<string, System.Collections.Generic.IReadOnlyList<System.Collections.Generic.KeyValuePair<string, string>>?>? PoamDetailLookup { get; set; }
}
