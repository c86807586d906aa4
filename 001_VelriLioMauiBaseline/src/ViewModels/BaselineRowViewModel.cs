/*
 * Presents one host paired with one STIG as a bindable grid row. Host and STIG setters write
 * straight into the model objects through SetHostValue or SetStigValue, which both funnel into
 * SetModelValue: it skips equal values, applies the change, raises the property's notification and
 * then invokes the edit callback. Scan columns instead live in private fields and only raise
 * notifications. The derived InScansState, HostInfoState and CanUseScanValues strings are
 * recomputed on each read and are announced by the setters they depend on. The two Refresh methods
 * re-announce whole column groups when the model was changed elsewhere.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// ViewModel for a single Host × STIG row in the master grid.
/// Mutable fields are written through to the underlying <see cref="StigEntry"/> / <see cref="BaselineHost.Info"/>,
/// and every change is reported through the edit callback.
/// </summary>
public sealed class BaselineRowViewModel : ObservableObject
{
    /// <summary>
    /// Invoked after each host or STIG edit that actually changes a model value; scan-column
    /// setters and the Refresh methods never call it.
    /// </summary>
    private readonly System.Action _onEdited;
    private bool _inScans;
    private bool _scanStatusKnown;
    private string _hostInfoMatch = "";
    private string _scanSummary = "";

    /// <summary>
    /// Host and stig are held by reference, so edits through this row change those same objects for
    /// anything else holding them.
    /// </summary>
    public BaselineRowViewModel(BaselineHost host, StigEntry stig, System.Action onEdited)
    {
        Host = host;
        Stig = stig;
        _onEdited = onEdited;
    }

    public BaselineHost Host { get; }
    public StigEntry Stig { get; }

    // ── Host columns (editable) ───────────────────────────────────────────────

    public string Hostname
    {
        get => Host.Name;
        // CallerMemberName fills in "Hostname" here, so the notification names this view-model
        // property rather than the model field.
        set => SetHostValue(Host.Name, value, v => Host.Name = v);
    }

    public string Ip
    {
        get => Host.Info.Ip;
        set => SetHostValue(Host.Info.Ip, value, v => Host.Info.Ip = v);
    }

    public string Mac
    {
        get => Host.Info.Mac;
        set => SetHostValue(Host.Info.Mac, value, v => Host.Info.Mac = v);
    }

    public string Fqdn
    {
        get => Host.Info.Fqdn;
        set => SetHostValue(Host.Info.Fqdn, value, v => Host.Info.Fqdn = v);
    }

    public string TargetComment
    {
        get => Host.Info.TargetComment;
        set => SetHostValue(Host.Info.TargetComment, value, v => Host.Info.TargetComment = v);
    }

    public string AssetType
    {
        get => Host.Info.AssetType;
        set => SetHostValue(Host.Info.AssetType, value, v => Host.Info.AssetType = v);
    }

    public string Os
    {
        get => Host.Info.Os;
        set => SetHostValue(Host.Info.Os, value, v => Host.Info.Os = v);
    }

    public string Manufacturer
    {
        get => Host.Info.Manufacturer;
        set => SetHostValue(Host.Info.Manufacturer, value, v => Host.Info.Manufacturer = v);
    }

    public string Model
    {
        get => Host.Info.Model;
        set => SetHostValue(Host.Info.Model, value, v => Host.Info.Model = v);
    }

    public string Firmware
    {
        get => Host.Info.Firmware;
        set => SetHostValue(Host.Info.Firmware, value, v => Host.Info.Firmware = v);
    }

    public string Location
    {
        get => Host.Info.Location;
        set => SetHostValue(Host.Info.Location, value, v => Host.Info.Location = v);
    }

    public string IaEnabled
    {
        get => Host.Info.IaEnabled;
        set => SetHostValue(Host.Info.IaEnabled, value, v => Host.Info.IaEnabled = v);
    }

    public string Nsa
    {
        get => Host.Info.Nsa;
        set => SetHostValue(Host.Info.Nsa, value, v => Host.Info.Nsa = v);
    }

    public string Virtual
    {
        get => Host.Info.Virtual;
        set => SetHostValue(Host.Info.Virtual, value, v => Host.Info.Virtual = v);
    }

    // ── STIG columns (editable where applicable) ──────────────────────────────

    public string StigId => Stig.Id;
    public string Title => Stig.Title;
    public string Version => Stig.Version;
    public string Release => Stig.Release;

    public bool WebOrDb
    {
        get => Stig.WebOrDb;
        set => SetStigValue(Stig.WebOrDb, value, v => Stig.WebOrDb = v);
    }

    public string Site
    {
        get => Stig.Site;
        set
        {
            SetStigValue(Stig.Site, value, v => Stig.Site = v);
            // Runs even when the value was unchanged, so re-entering the same non-blank Site can
            // still switch WebOrDb on.
            AutoSetWebOrDb();
        }
    }

    public string Instance
    {
        get => Stig.Instance;
        set
        {
            SetStigValue(Stig.Instance, value, v => Stig.Instance = v);
            AutoSetWebOrDb();
        }
    }

    /// <summary>Turns on the Web/DB flag when the user provides a Site or Instance, since either implies a web/db STIG.</summary>
    private void AutoSetWebOrDb()
    {
        // Never turns the flag off: clearing both Site and Instance leaves WebOrDb as it is.
        if (Stig.WebOrDb) return;
        if (string.IsNullOrWhiteSpace(Stig.Site) && string.IsNullOrWhiteSpace(Stig.Instance)) return;
        // Goes through the WebOrDb setter, so the change also reaches the model and fires the edit
        // callback.
        WebOrDb = true;
        OnPropertyChanged(nameof(WebOrDb));
    }

    // ── Scan columns ─────────────────────────────────────────────────────────

    public bool InScans
    {
        get => _inScans;
        set
        {
            if (_inScans != value)
            {
                _inScans = value;
                OnPropertyChanged();
                // InScansState is computed from this value, so bindings to it must be told as
                // well.
                OnPropertyChanged(nameof(InScansState));
            }
        }
    }

    public bool ScanStatusKnown
    {
        get => _scanStatusKnown;
        set
        {
            if (_scanStatusKnown != value)
            {
                _scanStatusKnown = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(InScansState));
            }
        }
    }

    public string HostInfoMatch
    {
        get => _hostInfoMatch;
        set
        {
            if (_hostInfoMatch == value) return;
            _hostInfoMatch = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HostInfoState));
            // CanUseScanValues derives from HostInfoState, which derives from this string, so all
            // three are announced together.
            OnPropertyChanged(nameof(CanUseScanValues));
        }
    }

    public string ScanSummary
    {
        get => _scanSummary;
        set
        {
            if (_scanSummary != value)
            {
                _scanSummary = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// True only when HostInfoMatch is non-empty and not exactly "Yes".
    /// </summary>
    public bool CanUseScanValues => HostInfoState == "mismatch";

    /// <summary>
    /// Empty until ScanStatusKnown is set, whatever InScans holds; once known, true gives "yes" and
    /// false gives "no".
    /// </summary>
    public string InScansState => ScanStatusKnown ? (InScans ? "yes" : "no") : "";

    /// <summary>
    /// Comparison is case-sensitive: "Yes" gives "ok", while "yes" or "No" gives "mismatch", and an
    /// empty string gives "".
    /// </summary>
    public string HostInfoState => HostInfoMatch.Length == 0 ? "" : (HostInfoMatch == "Yes" ? "ok" : "mismatch");

    /// <summary>Notifies host-side properties as changed.</summary>
    public void RefreshHostProperties()
    {
        // Only raises notifications; no model value is written and the edit callback is not
        // invoked.
        foreach (var name in HostPropertyNames) OnPropertyChanged(name);
    }

    /// <summary>Notifies STIG-side properties as changed.</summary>
    public void RefreshStigProperties()
    {
        foreach (var name in StigPropertyNames) OnPropertyChanged(name);
    }

    /// <summary>
    /// The host and STIG variants behave identically; each lets CallerMemberName capture the
    /// calling property's name and passes it on.
    /// </summary>
    private void SetHostValue<T>(T current, T value, System.Action<T> apply, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        SetModelValue(current, value, apply, propertyName);
    }

    private void SetStigValue<T>(T current, T value, System.Action<T> apply, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        SetModelValue(current, value, apply, propertyName);
    }

    private void SetModelValue<T>(T current, T value, System.Action<T> apply, string? propertyName)
    {
        // Default equality compares strings by content and bools by value, so an unchanged value
        // produces no notification and no edit callback.
        if (EqualityComparer<T>.Default.Equals(current, value)) return;
        // The model is written before notifying, so change handlers and the edit callback read the
        // new value.
        apply(value);
        OnPropertyChanged(propertyName);
        _onEdited();
    }

    /// <summary>
    /// RefreshHostProperties announces only the names listed here; a host property left out keeps
    /// showing its old value after an outside change.
    /// </summary>
    private static readonly string[] HostPropertyNames =
    [
        nameof(Hostname), nameof(Ip), nameof(Mac), nameof(Fqdn), nameof(TargetComment),
        nameof(AssetType), nameof(Os), nameof(Manufacturer), nameof(Model), nameof(Firmware),
        nameof(Location), nameof(IaEnabled), nameof(Nsa), nameof(Virtual),
    ];

    private static readonly string[] StigPropertyNames =
    [
        nameof(StigId), nameof(Title), nameof(Version), nameof(Release), nameof(WebOrDb),
        nameof(Site), nameof(Instance),
    ];
}
