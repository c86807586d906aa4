/*
 * Backs an edit drawer for one host of a baseline document. The constructor copies the host's name
 * and info fields into observable properties, and each property's change hook writes the new value
 * straight back into the host and then calls the edit callback, so there is no separate save step.
 * A suppress flag stops the initial copy, and the revert after a hostname clash, from counting as
 * edits. Batteries wrap the host's Stigs entries one each. Removing one updates both lists, and
 * removing the last one also removes the host and closes the drawer.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>Master edit drawer for one host: identity, target info, and its test batteries.</summary>
public sealed partial class HostDrawerViewModel : ObservableObject
{
    public static readonly IReadOnlyList<string> AssetTypeOptions = ["Computing", "Non-Computing"];
    /// <summary>
    /// The empty first item lets a host whose value is blank still match a picker item, so the
    /// picker does not write null for it.
    /// </summary>
    public static readonly IReadOnlyList<string> YesNoOptions = ["", "Yes", "No"];

    private readonly BaselineDocument _document;
    private readonly BaselineHost _host;
    private readonly IBaselineDialogService _dialogs;
    private readonly Action _onEdited;
    private readonly Action _onStructureChanged;
    private readonly Action _onClosed;
    /// <summary>
    /// While true, change hooks neither touch the host nor call _onEdited.
    /// </summary>
    private bool _suppress;

    public HostDrawerViewModel(
        BaselineDocument document,
        BaselineHost host,
        IBaselineDialogService dialogs,
        Action onEdited,
        Action onStructureChanged,
        Action onClosed)
    {
        _document = document;
        _host = host;
        _dialogs = dialogs;
        _onEdited = onEdited;
        _onStructureChanged = onStructureChanged;
        _onClosed = onClosed;

        // Suppression must wrap these assignments, because each one runs its generated change
        // hook, which would otherwise write the same values back and report a spurious edit.
        _suppress = true;
        Hostname = host.Name;
        Ip = host.Info.Ip;
        Mac = host.Info.Mac;
        Fqdn = host.Info.Fqdn;
        TargetComment = host.Info.TargetComment;
        AssetType = host.Info.AssetType;
        Os = host.Info.Os;
        Manufacturer = host.Info.Manufacturer;
        Model = host.Info.Model;
        Firmware = host.Info.Firmware;
        Location = host.Info.Location;
        IaEnabled = host.Info.IaEnabled;
        Nsa = host.Info.Nsa;
        Virtual = host.Info.Virtual;
        _suppress = false;

        // Each battery shares the alert dialog and the edit callback, so battery edits reach the
        // same owner as host edits.
        Batteries = new ObservableCollection<DrawerBatteryViewModel>(
            host.Stigs.Select(s => new DrawerBatteryViewModel(host, s, _dialogs.ShowAlertAsync, _onEdited)));
    }

    public BaselineHost Host => _host;
    public ObservableCollection<DrawerBatteryViewModel> Batteries { get; }
    public IReadOnlyList<string> AssetTypes => AssetTypeOptions;
    public IReadOnlyList<string> YesNo => YesNoOptions;
    /// <summary>
    /// This is computed and not auto-notified: 1 gives "1 test battery" and 3 gives "3 test
    /// batteries". RemoveBatteryAsync raises its change by hand.
    /// </summary>
    public string BatteryCountText => $"{Batteries.Count} test batter{(Batteries.Count == 1 ? "y" : "ies")}";

    [ObservableProperty] private string hostname = "";
    [ObservableProperty] private string ip = "";
    [ObservableProperty] private string mac = "";
    [ObservableProperty] private string fqdn = "";
    [ObservableProperty] private string targetComment = "";
    [ObservableProperty] private string assetType = "";
    [ObservableProperty] private string os = "";
    [ObservableProperty] private string manufacturer = "";
    [ObservableProperty] private string model = "";
    [ObservableProperty] private string firmware = "";
    [ObservableProperty] private string location = "";
    [ObservableProperty] private string iaEnabled = "";
    [ObservableProperty] private string nsa = "";
    [ObservableProperty] private string @virtual = "";

    /// <summary>
    /// Every info field except the pickers routes through here, so suppression and the edit
    /// callback are handled in one place.
    /// </summary>
    private void SetInfo(Action<HostInfo> apply)
    {
        if (_suppress) return;
        apply(_host.Info);
        _onEdited();
    }

    /// <summary>
    /// Text that is blank after trimming is ignored, leaving the host's old name in place even
    /// though the field shows blank.
    /// </summary>
    partial void OnHostnameChanged(string value)
    {
        if (_suppress) return;
        var name = value.Trim();
        if (name.Length == 0) return;
        var clash = BaselineOperations.FindHost(_document, name);
        // Finding the host itself is not a clash, e.g. when only surrounding spaces change.
        if (clash != null && !ReferenceEquals(clash, _host))
        {
            // The revert sets Hostname again, which re-enters this hook. Suppression keeps that
            // re-entry from reprocessing the old name.
            _suppress = true;
            Hostname = _host.Name;
            _suppress = false;
            // The alert is not awaited, so the hook returns at once.
            _ = _dialogs.ShowAlertAsync("Hostname In Use", $"Another host named \"{name}\" already exists in this baseline.");
            return;
        }
        // The trimmed name is stored, while the bound property keeps the text as typed.
        _host.Name = name;
        _onEdited();
    }

    partial void OnIpChanged(string value) => SetInfo(i => i.Ip = value);
    partial void OnMacChanged(string value) => SetInfo(i => i.Mac = value);
    partial void OnFqdnChanged(string value) => SetInfo(i => i.Fqdn = value);
    partial void OnTargetCommentChanged(string value) => SetInfo(i => i.TargetComment = value);
    // The pickers write null when the host's value is not among their items, which is no edit.
    partial void OnAssetTypeChanged(string value) { if (value is not null) SetInfo(i => i.AssetType = value); }
    partial void OnOsChanged(string value) => SetInfo(i => i.Os = value);
    partial void OnManufacturerChanged(string value) => SetInfo(i => i.Manufacturer = value);
    partial void OnModelChanged(string value) => SetInfo(i => i.Model = value);
    partial void OnFirmwareChanged(string value) => SetInfo(i => i.Firmware = value);
    partial void OnLocationChanged(string value) => SetInfo(i => i.Location = value);
    partial void OnIaEnabledChanged(string value) { if (value is not null) SetInfo(i => i.IaEnabled = value); }
    partial void OnNsaChanged(string value) { if (value is not null) SetInfo(i => i.Nsa = value); }
    partial void OnVirtualChanged(string value) { if (value is not null) SetInfo(i => i.Virtual = value); }

    [RelayCommand]
    private async Task RemoveBatteryAsync(DrawerBatteryViewModel battery)
    {
        // This is read before the dialog so the prompt can warn that the host itself will go.
        var isLast = Batteries.Count == 1;
        var ok = await _dialogs.ConfirmAsync("Remove Test Battery",
            $"Remove {battery.StigId} from {_host.Name}?" + (isLast ? "\n\nThis is the host's last battery — the host will be removed." : ""),
            "Yes", "No");
        if (!ok) return;

        // The model list and the bound collection are kept in step by removing from both.
        _host.Stigs.Remove(battery.Stig);
        Batteries.Remove(battery);
        OnPropertyChanged(nameof(BatteryCountText));

        // The model's list decides whether the host is now empty.
        if (_host.Stigs.Count == 0)
        {
            BaselineOperations.RemoveHost(_document, _host);
            _onStructureChanged();
            _onClosed();
            return;
        }

        // With batteries left, the drawer stays open and only the structure change is reported.
        _onStructureChanged();
    }

    [RelayCommand]
    private void Close() => _onClosed();
}
