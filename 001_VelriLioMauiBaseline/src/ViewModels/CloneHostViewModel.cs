/*
 * Backs a form that adds a new host to a baseline document by copying an existing host's details
 * and batteries. The constructor pre-fills the descriptive fields from the source host and leaves
 * hostname, IP, MAC and FQDN blank. CloneAsync validates the hostname, builds a HostInfo from the
 * current field values and passes it, with the remaining batteries' sources, to
 * BaselineOperations.AddClonedHost. It then runs the change callback before the close callback.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

public sealed partial class CloneHostViewModel : ObservableObject
{
    private readonly BaselineDocument _document;
    private readonly BaselineHost _source;
    private readonly IBaselineDialogService _dialogs;
    private readonly Action _onChanged;
    private readonly Action _onClosed;

    public CloneHostViewModel(BaselineDocument document, BaselineHost source,
        IBaselineDialogService dialogs, Action onChanged, Action onClosed)
    {
        _document = document;
        _source = source;
        _dialogs = dialogs;
        _onChanged = onChanged;
        _onClosed = onClosed;

        TargetComment = source.Info.TargetComment;
        AssetType = source.Info.AssetType;
        Os = source.Info.Os;
        Manufacturer = source.Info.Manufacturer;
        Model = source.Info.Model;
        Firmware = source.Info.Firmware;
        Location = source.Info.Location;
        IaEnabled = source.Info.IaEnabled;
        Nsa = source.Info.Nsa;
        Virtual = source.Info.Virtual;
        // Each source stig is wrapped once. Removing a battery only changes this collection; the
        // Source of each battery still listed is what gets cloned.
        Batteries = new ObservableCollection<CloneBatteryViewModel>(
            source.Stigs.Select(s => new CloneBatteryViewModel(s)));
    }

    public string SourceName => _source.Name;

    public ObservableCollection<CloneBatteryViewModel> Batteries { get; }

    public IReadOnlyList<string> AssetTypes => AssetTypeOptions;
    public IReadOnlyList<string> YesNo => YesNoOptions;
    // Dropdown options for the cloning form, drawn from the values already used
    // by the hosts in the baseline.
    public IReadOnlyList<string> ManufacturerOptions => DistinctValues(h => h.Info.Manufacturer);
    public IReadOnlyList<string> ModelOptions => DistinctValues(h => h.Info.Model);
    public IReadOnlyList<string> FirmwareOptions => DistinctValues(h => h.Info.Firmware);
    public IReadOnlyList<string> LocationOptions => DistinctValues(h => h.Info.Location);

    /// <summary>
    /// Trims each value, drops null or blank ones, removes duplicates ignoring case (the first
    /// spelling seen wins) and sorts ignoring case. For example, " Dell", "dell" and null give
    /// ["Dell"]. The list is rebuilt from the document on every read.
    /// </summary>
    private IReadOnlyList<string> DistinctValues(Func<BaselineHost, string?> selector) =>
        _document.Hosts
            .Select(h => selector(h)?.Trim() ?? string.Empty)
            .Where(v => v.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// These identify the new host, so they are never copied from the source.
    /// </summary>
    [ObservableProperty] private string hostname = "";
    [ObservableProperty] private string ip = "";
    [ObservableProperty] private string mac = "";
    [ObservableProperty] private string fqdn = "";
    [ObservableProperty] private string targetComment;
    [ObservableProperty] private string assetType;
    [ObservableProperty] private string os;
    [ObservableProperty] private string manufacturer;
    [ObservableProperty] private string model;
    [ObservableProperty] private string firmware;
    [ObservableProperty] private string location;
    [ObservableProperty] private string iaEnabled;
    [ObservableProperty] private string nsa;
    [ObservableProperty] private string @virtual;

    private static readonly IReadOnlyList<string> AssetTypeOptions = ["Computing", "Non-Computing"];
    /// <summary>
    /// The empty first entry lets a yes/no field stay unset; ClearAll resets to it.
    /// </summary>
    private static readonly IReadOnlyList<string> YesNoOptions = ["", "Yes", "No"];

    [RelayCommand]
    private void RemoveBattery(CloneBatteryViewModel battery) => Batteries.Remove(battery);

    [RelayCommand]
    private void ClearAll()
    {
        // Blanks the copied fields as well as the identity fields, but leaves the battery list
        // unchanged.
        Hostname = Ip = Mac = Fqdn = TargetComment = "";
        Os = Manufacturer = Model = Firmware = Location = "";
        AssetType = YesNoOptions[0];
        IaEnabled = Nsa = Virtual = YesNoOptions[0];
    }

    [RelayCommand]
    private async Task CloneAsync()
    {
        // Only the hostname is trimmed; the other fields are stored exactly as entered.
        string name = Hostname.Trim();
        if (name.Length == 0)
        {
            await _dialogs.ShowAlertAsync("No Hostname", "Enter a hostname for the new host.");
            return;
        }
        // If a host is found under this name, an alert is shown and nothing is added.
        if (BaselineOperations.FindHost(_document, name) is not null)
        {
            await _dialogs.ShowAlertAsync("Hostname In Use", $"A host named \"{name}\" already exists in this baseline.");
            return;
        }
        var info = new HostInfo
        {
            Ip = Ip, Mac = Mac, Fqdn = Fqdn, TargetComment = TargetComment,
            AssetType = AssetType, Os = Os, Manufacturer = Manufacturer, Model = Model,
            Firmware = Firmware, Location = Location, IaEnabled = IaEnabled, Nsa = Nsa,
            Virtual = Virtual,
        };
        BaselineOperations.AddClonedHost(_document, name, info, Batteries.Select(b => b.Source));
        // Neither callback runs when validation fails, so the form stays open for correction.
        _onChanged();
        _onClosed();
    }

    /// <summary>
    /// Closes without calling the change callback, and nothing is written to the document.
    /// </summary>
    [RelayCommand]
    private void Cancel() => _onClosed();
}
