using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// One backfillable field surfaced for the Update tile, bound to a
/// checkbox. <see cref="Include"/> defaults on.
/// </summary>
public sealed partial class AcasSyncUpdateItem : ObservableObject
{
    public AcasSyncUpdateItem(AcasUpdateCandidate candidate)
    {
        Candidate = candidate;
    }

    public AcasUpdateCandidate Candidate { get; }

    public string Hostname => Candidate.Host.Name;

    /// <summary>"FQDN: (blank) &rarr; host.example" — a blank current
    /// value is shown as "(blank)".</summary>
    public string Description
    {
        get
        {
            // Whitespace-only values also count as blank, so "  " displays as "(blank)".
            var current = string.IsNullOrWhiteSpace(Candidate.CurrentValue)
                ? "(blank)"
                : Candidate.CurrentValue;
            return $"{Candidate.Field}: {current} → {Candidate.NewValue}";
        }
    }

    /// <summary>
    /// Starts checked, so every field backfill applies unless the user clears it.
    /// </summary>
    [ObservableProperty]
    private bool include = true;
}
