/*
 * Builds the Reports page's tables from the coordinator's Nessus vulnerability and host-info
 * tables. DvlView and HostInfoView wrap those tables directly. HardwareView is instead a snapshot
 * that is rebuilt each time a TableUpdatedMessage names the vulnerability table. The drawer
 * methods pick host-info rows by hostname. The export splits the findings by source file and
 * writes one workbook per file.
 */
using System.Collections.ObjectModel;
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;
using VelriLio.ReportKit.Writers;

namespace NorleRia.ViewModels;

/// <summary>
/// The Reports page's tables over the loaded scans: the DVL (every finding), the hardware list
/// (one row per host) and the host information, with the host-info drawer.
/// </summary>
public sealed partial class ReportsViewModel : ObservableObject
{
    /// <summary>
    /// ToTable(true, ...) keeps one row per distinct combination of these columns. A host seen in
    /// 40 findings with identical values gives one row, but a host reported with two MAC addresses
    /// gives two.
    /// </summary>
    private static readonly string[] HardwareColumns =
    [
        VulnColumns.Hostname, VulnColumns.HostIP, VulnColumns.OS, VulnColumns.HostDescription, VulnColumns.DnsName,
        VulnColumns.MacAddress,
    ];

    private readonly DataTableCoordinator _coordinator;
    private readonly ViewRefresh _refresh;

    [ObservableProperty] private DataView? _hardwareView;
    [ObservableProperty] private string _hostDrawerTitle = "";

    public ReportsViewModel(DataTableCoordinator coordinator, ViewActivity activity)
    {
        _coordinator = coordinator;
        DvlView = new DataView(coordinator.Nessus._dtVulns);
        HostInfoView = new DataView(coordinator.Nessus._dtHostInfo);
        _refresh = activity.Create("Reports", RefreshAsync);
        // Only changes to the vulnerability table rebuild the hardware list; other table names are
        // ignored.
        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) => { if (m.TableName == "_dtVulns") _refresh.Request(); });
        // Asks for the first build at once, so the hardware list exists before any update message
        // arrives.
        _refresh.Request();
    }

    public DataView DvlView { get; }

    public DataView HostInfoView { get; }

    public ObservableCollection<HostInfoField> HostDrawerFields { get; } = [];

    /// <summary>
    /// Runs on the main thread because HardwareView is bound by the page. Assigning a new view
    /// raises its change notification.
    /// </summary>
    private Task RefreshAsync() => MainThread.InvokeOnMainThreadAsync(() =>
        HardwareView = new DataView(_coordinator.Nessus._dtVulns).ToTable(true, HardwareColumns).DefaultView);

    /// <summary>Fills the drawer with every property the host's scans recorded.</summary>
    public void PopulateHostInfoDrawer(DataRowView row)
    {
        var host = row["Hostname"]?.ToString() ?? "";
        HostDrawerTitle = host;
        HostDrawerFields.Clear();
        // Hostnames are compared case-insensitively. Each matching row becomes one field, in table
        // order, so repeated Field names all appear.
        foreach (var info in _coordinator.Nessus._dtHostInfo.AsEnumerable()
                     .Where(r => string.Equals(r["Hostname"]?.ToString(), host, StringComparison.OrdinalIgnoreCase)))
            HostDrawerFields.Add(new HostInfoField(info["Field"]?.ToString() ?? "", info["Value"]?.ToString() ?? ""));
    }

    /// <summary>
    /// The title is the first line, followed by one "Name: Value" line per field. With no fields,
    /// the text is just the title.
    /// </summary>
    public string BuildHostInfoDrawerText() =>
        string.Join(Environment.NewLine, HostDrawerFields.Select(f => $"{f.Name}: {f.Value}").Prepend(HostDrawerTitle));

    /// <summary>Writes one DVL workbook per loaded scan into <paramref name="folder"/>; returns how many.</summary>
    public Task<int> ExportDvlPerScanAsync(string folder) => Task.Run(() =>
    {
        var vulns = _coordinator.Nessus._dtVulns;
        var count = 0;
        // Rows whose path is null or DBNull fall into the "" group, which is written as "scan
        // DVL.xlsx".
        foreach (var scan in vulns.AsEnumerable().GroupBy(r => r[VulnColumns.FilenamePath]?.ToString() ?? ""))
        {
            var table = scan.CopyToDataTable();
            var writer = new ExcelReportWriter(new Workbook());
            writer.AddSheet("DVL").AddTable(table);
            var name = Path.GetFileNameWithoutExtension(scan.Key);
            // File.Create overwrites an existing file of the same name. The using releases each
            // file at the end of its loop pass.
            using var file = File.Create(Path.Combine(folder, $"{(name.Length == 0 ? "scan" : name)} DVL.xlsx"));
            new XlsxFormatProvider().Export(writer.Workbook, file);
            // Counts only workbooks fully exported. An exception ends the loop and faults the
            // returned task.
            count++;
        }
        return count;
    });
}
