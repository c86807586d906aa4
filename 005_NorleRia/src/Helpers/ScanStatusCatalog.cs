namespace NorleRia.Helpers;

/// <summary>One plugin a scan status rests on, and what the status requires of it.</summary>
public sealed record ScanStatusPlugin(string Id, string Name, string Requirement);

/// <summary>What a scan status means, the logic that gives it, and the plugins behind it.</summary>
public sealed record ScanStatusDefinition(string Description, string Logic, IReadOnlyList<ScanStatusPlugin> Plugins);

/// <summary>The meaning of each status <see cref="ScanStatusRules"/> gives a host.</summary>
public static class ScanStatusCatalog
{
    private static readonly ScanStatusPlugin ScanInfo = new("19506", "Nessus Scan Information", "Reports the scan ran");
    private static readonly ScanStatusPlugin PatchAvailable = new("117887", "OS Security Patch Assessment Available", "Local checks ran");
    private static readonly ScanStatusPlugin ValidCredentials = new("141118", "Target Credential Status by Authentication Protocol - Valid Credentials Provided", "Local checks ran");
    private static readonly ScanStatusPlugin PatchFailed = new("21745", "OS Security Patch Assessment Failed", "Authentication failed");
    private static readonly ScanStatusPlugin CredentialFailure = new("104410", "Target Credential Status by Authentication Protocol - Failure for Provided Credentials", "Authentication failed");

    private static readonly Dictionary<string, ScanStatusDefinition> Definitions = new(StringComparer.OrdinalIgnoreCase)
    {
        [ScanStatusRules.LocalChecks] = new("The scan logged in to the host and ran its local checks.",
            "Plugin 117887 or 141118 was reported and neither 21745 nor 104410 was.",
            [PatchAvailable, ValidCredentials, PatchFailed, CredentialFailure]),
        [ScanStatusRules.RemoteOnly] = new("The scan reached the host but ran remote checks only, so its findings are incomplete.",
            "Plugin 19506 was reported with no local-check plugin (117887, 141118) and no authentication failure.",
            [ScanInfo, PatchAvailable, ValidCredentials]),
        [ScanStatusRules.AuthFailure] = new("The scan could not log in to the host with the credentials it was given.",
            "Plugin 21745 or 104410 was reported.",
            [PatchFailed, CredentialFailure]),
        [ScanStatusRules.NoScanInfo] = new("The scan reported no Scan Information for the host, so how it was scanned is unknown.",
            "None of 19506, 117887, 141118, 21745 or 104410 was reported.",
            [ScanInfo]),
    };

    /// <summary>The definition of <paramref name="status"/>, or null for an unknown status.</summary>
    public static ScanStatusDefinition? Find(string? status) =>
        status is not null && Definitions.TryGetValue(status.Trim(), out var def) ? def : null;
}
