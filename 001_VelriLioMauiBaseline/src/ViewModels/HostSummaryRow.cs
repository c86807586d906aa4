using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// One row in the Hosts Summary grid. Wraps a <see cref="BaselineHost"/>
/// with computed display fields (Battery count) plus scan-correlation
/// state (InScans, HostInfoMatch, ScanSummary).
/// </summary>
public sealed class HostSummaryRow : ObservableObject
{
    private bool _inScans;
    private bool _scanStatusKnown;
    private string _hostInfoMatch = "";
    private string _scanSummary = "";

    public HostSummaryRow(BaselineHost host) => Host = host;

    public BaselineHost Host { get; }

    public string Hostname => Host.Name;
    public string Ip => Host.Info.Ip;
    public string Mac => Host.Info.Mac;
    public string Fqdn => Host.Info.Fqdn;
    public string TargetComment => Host.Info.TargetComment;
    public string AssetType => Host.Info.AssetType;
    public string Os => Host.Info.Os;
    public string Manufacturer => Host.Info.Manufacturer;
    public string Model => Host.Info.Model;
    public string Firmware => Host.Info.Firmware;
    public string Location => Host.Info.Location;
    public string IaEnabled => Host.Info.IaEnabled;
    public string Nsa => Host.Info.Nsa;
    public string Virtual => Host.Info.Virtual;
    public int Batteries => Host.Stigs.Count;

    /// <summary>Whether the host was found in the scans. Only shown when
    /// <see cref="ScanStatusKnown"/> is true.</summary>
    public bool InScans
    {
        get => _inScans;
        set
        {
            // The equality guard avoids raising InScansState when nothing changed.
            if (_inScans == value) return;
            _inScans = value;
            OnPropertyChanged(nameof(InScans));
            // InScansState is derived from this value, so it must be re-raised here or bound cells
            // stay stale.
            OnPropertyChanged(nameof(InScansState));
        }
    }

    /// <summary>Whether scan correlation ran for this host. False leaves
    /// <see cref="InScansState"/> blank.</summary>
    public bool ScanStatusKnown
    {
        get => _scanStatusKnown;
        set
        {
            if (_scanStatusKnown == value) return;
            _scanStatusKnown = value;
            OnPropertyChanged(nameof(ScanStatusKnown));
            // InScansState also depends on ScanStatusKnown, so both setters raise it.
            OnPropertyChanged(nameof(InScansState));
        }
    }

    /// <summary>Comparison result: 'Yes' / 'Mismatch' / 'Unknown'.</summary>
    public string HostInfoMatch
    {
        get => _hostInfoMatch;
        set
        {
            if (_hostInfoMatch == value) return;
            _hostInfoMatch = value;
            OnPropertyChanged(nameof(HostInfoMatch));
            OnPropertyChanged(nameof(HostInfoState));
            // HostInfoState and CanUseScanValues both derive from HostInfoMatch and have no setter
            // of their own to raise them.
            OnPropertyChanged(nameof(CanUseScanValues));
        }
    }

    /// <summary>Pre-rendered scan summary text.</summary>
    public string ScanSummary
    {
        get => _scanSummary;
        set
        {
            if (_scanSummary == value) return;
            _scanSummary = value;
            OnPropertyChanged(nameof(ScanSummary));
        }
    }

    /// <summary>
    /// True for any non-empty value other than "Yes", so "Unknown" and "Mismatch" both enable it.
    /// </summary>
    public bool CanUseScanValues => HostInfoState == "mismatch";
    /// <summary>
    /// An unknown scan status shows blank rather than "no", so a host not yet correlated is not
    /// read as missing.
    /// </summary>
    public string InScansState => ScanStatusKnown ? (InScans ? "yes" : "no") : "";
    /// <summary>
    /// Matching is exact and case-sensitive: "yes" or a null value falls to "mismatch", while only
    /// the empty string reads as blank.
    /// </summary>
    public string HostInfoState => HostInfoMatch switch
    {
        "" => "",
        "Yes" => "ok",
        _ => "mismatch",
    };

    /// <summary>Force all computed bindings to re-pull.</summary>
    public void Refresh() => OnPropertyChanged(string.Empty);
}
