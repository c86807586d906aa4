using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// One ACAS scan host surfaced for the Add tile, bound to a
/// checkbox. <see cref="Include"/> defaults on; consumers may
/// clear it to defer adding the host this round. Screening concerns
/// (excluded IP range / OUI prefix) are computed at construction.
/// </summary>
public sealed partial class AcasSyncAddItem : ObservableObject
{
    /// <summary>
    /// Screening runs once here, so Concerns, HasConcerns and ConcernSummary never change after
    /// construction even if the scan data does.
    /// </summary>
    public AcasSyncAddItem(AcasAddCandidate candidate)
    {
        Candidate = candidate;
        Concerns = AcasAddScreening.Screen(candidate.Scan);
    }

    public AcasAddCandidate Candidate { get; }

    /// <summary>Every screening concern that matched this host;
    /// empty when it clears.</summary>
    public IReadOnlyList<AddConcern> Concerns { get; }

    /// <summary>Whether the host tripped any concern.</summary>
    public bool HasConcerns => Concerns.Count > 0;

    /// <summary>Human summary of every concern, joined with line
    /// breaks; empty when it clears.</summary>
    public string ConcernSummary =>
        string.Join(Environment.NewLine,
            Concerns.Select(AcasAddScreening.Describe));

    public string Hostname => Candidate.Scan.Hostname;

    /// <summary>
    /// Joins only the non-blank parts, so a host with just an IP and FQDN shows "ip · fqdn" with no
    /// empty separator.
    /// </summary>
    public string Details =>
        string.Join(" · ",
            new[] { Candidate.Scan.Ip, Candidate.Scan.Mac, Candidate.Scan.Fqdn }
                .Where(p => !string.IsNullOrWhiteSpace(p)));

    /// <summary>
    /// Starts checked, so every host is added unless the user clears it.
    /// </summary>
    [ObservableProperty]
    private bool include = true;
}
