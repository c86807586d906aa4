/*
 * Checks that the trimmed hostname is non-empty and not already in the document, and otherwise
 * shows an alert and leaves the screen open. It then creates the host, copies in the trimmed info
 * fields and the asset type, and gives it an ACAS battery if it has none. Finally it reports the
 * name and closes.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// Backs the Add Host screen. Creates a manual host carrying an ACAS battery, so the
/// host immediately counts toward ACAS progress. Hostnames are unique baseline-wide,
/// so a duplicate is refused here.
/// </summary>
public sealed partial class AddHostViewModel : ObservableObject
{
    /// <summary>
    /// These are the two choices offered; the assetType field starts at the first one, "Computing".
    /// </summary>
    private static readonly IReadOnlyList<string> AssetTypeOptions = ["Computing", "Non-Computing"];

    private readonly BaselineDocument _document;
    private readonly IBaselineDialogService _dialogs;
    private readonly Action<string> _onApplied;
    private readonly Action _onClosed;

    public AddHostViewModel(BaselineDocument document,
        IBaselineDialogService dialogs,
        Action<string> onApplied,
        Action onClosed)
    {
        _document = document;
        _dialogs = dialogs;
        _onApplied = onApplied;
        _onClosed = onClosed;
    }

    public IReadOnlyList<string> AssetTypes => AssetTypeOptions;

    [ObservableProperty] private string hostname = "";
    [ObservableProperty] private string ip = "";
    [ObservableProperty] private string mac = "";
    [ObservableProperty] private string fqdn = "";
    [ObservableProperty] private string os = "";
    [ObservableProperty] private string assetType = "Computing";

    [RelayCommand]
    private async Task AddAsync()
    {
        // The trimmed name is used for the lookup, the creation and the callback alike, so " web01
        // " becomes "web01" everywhere.
        var name = Hostname.Trim();
        if (name.Length == 0)
        {
            await _dialogs.ShowAlertAsync("No Hostname", "Enter a hostname for the new host.");
            return;
        }
        // The duplicate check runs before GetOrAddHost. On refusal the method returns without
        // calling _onClosed, so the user can edit the name and try again.
        if (BaselineOperations.FindHost(_document, name) is not null)
        {
            await _dialogs.ShowAlertAsync("Hostname In Use",
                $"A host named \"{name}\" already exists in this baseline.");
            return;
        }

        var host = BaselineOperations.GetOrAddHost(_document, name);
        host.Info.Ip = Ip.Trim();
        host.Info.Mac = Mac.Trim();
        host.Info.Fqdn = Fqdn.Trim();
        host.Info.Os = Os.Trim();
        // A blank asset type leaves host.Info.AssetType with whatever value it already held.
        if (!string.IsNullOrWhiteSpace(AssetType))
            host.Info.AssetType = AssetType;

        // Carry the ACAS battery, which is what puts the host under ACAS management.
        if (!BaselineOperations.HasAcas(host))
            BaselineOperations.AddBattery(host, BaselineOperations.CreateAcasEntry());

        // The callback receives the trimmed name, then the screen closes.
        _onApplied(name);
        _onClosed();
    }

    [RelayCommand] private void Cancel() => _onClosed();
}
