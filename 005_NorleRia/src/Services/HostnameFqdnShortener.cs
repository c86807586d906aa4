using System.Data;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;

namespace NorleRia.Services;

/// <summary>
/// The "shorten FQDN host names" rule: while it is on, fully qualified host names in the loaded
/// findings ("web01.corp.example.com") are cut to their host part ("web01"). Shared by the Files
/// page's notice and the Analyze panes; the switch is the <see cref="ISettingsService.ShortenFqdnHostnames"/> setting.
/// </summary>
public sealed class HostnameFqdnShortener : ObservableObject
{
    private readonly DataTableCoordinator _data;
    private readonly ISettingsService _settings;

    public HostnameFqdnShortener(DataTableCoordinator data, ISettingsService settings)
    {
        _data = data;
        _settings = settings;
        // Turning the setting on (here, on the Files page or on Options) shortens the loaded names.
        WeakReferenceMessenger.Default.Register<HostnameFqdnShortener, HostnameFillOptionChangedMessage>(this, (s, m) =>
        {
            s.OnPropertyChanged(nameof(IsEnabled));
            _ = s.ApplyAsync();
        });
    }

    public bool IsEnabled
    {
        get => _settings.ShortenFqdnHostnames;
        set
        {
            if (value != _settings.ShortenFqdnHostnames)
                _settings.ShortenFqdnHostnames = value;
        }
    }

    /// <summary>
    /// True for a dotted DNS name; IP addresses and single labels are not FQDNs.
    /// </summary>
    public static bool IsFqdn(string? hostname)
    {
        var name = hostname?.Trim().TrimEnd('.');
        return !string.IsNullOrEmpty(name) && name.IndexOf('.') > 0 && !IPAddress.TryParse(name, out _);
    }

    /// <summary>The host part of an FQDN; any other value is returned as it is.</summary>
    public static string Shorten(string? hostname) =>
        IsFqdn(hostname) ? hostname!.Trim()[..hostname!.Trim().IndexOf('.')] : hostname ?? "";

    /// <summary>The distinct FQDN host names in the loaded findings.</summary>
    public IReadOnlyList<string> FqdnHostnames() =>
        _data.Nessus._dtVulns.Columns.Contains(VulnColumns.Hostname)
            ? _data.Nessus._dtVulns.AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted)
                .Select(r => r[VulnColumns.Hostname] as string)
                .Where(IsFqdn).Select(h => h!).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
            : [];

    /// <summary>
    /// With the rule on, rewrites the loaded findings' FQDN host names to their host part and
    /// announces the change. Returns the number of rows rewritten.
    /// </summary>
    public async Task<int> ApplyAsync()
    {
        if (!IsEnabled || !_data.Nessus._dtVulns.Columns.Contains(VulnColumns.Hostname))
            return 0;
        int changed = 0;
        foreach (DataRow row in _data.Nessus._dtVulns.Rows)
        {
            if (row.RowState != DataRowState.Deleted && row[VulnColumns.Hostname] is string name && IsFqdn(name))
            {
                row[VulnColumns.Hostname] = Shorten(name);
                changed++;
            }
        }
        if (changed > 0)
            await _data.RaiseTableUpdatedAsync(nameof(NessusDataStore._dtVulns));
        return changed;
    }
}
