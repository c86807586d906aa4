/*
 * Adapts the shared list editor to port entries. It supplies the list's key, file name and nouns,
 * builds display names and match keys, and turns scanned ports and baseline rows into editable
 * entries. It writes entries back as baseline model entries and defines the bulk-edit fields and
 * how each one sets an entry. The slide-column types hold named column choices that report user
 * toggles through a callback, and a group that splits its columns into rows of a given width.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NorleRia.Models;
using NorleRia.Services;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using KitPort = VelriLio.Maui.Baseline.Models.PortsListEntry;
using PortsListEntry = NorleRia.Models.PortsListEntry;

namespace NorleRia.ViewModels;

/// <summary>
/// The Ports List tab: the known ports and protocols, kept in a JSON file or in the open
/// baseline, and checked against the ports the loaded scans report.
/// </summary>
public sealed partial class PortsListViewModel(ISettingsService settings, IFileService files, IBaselineDialogService dialogs,
    IInventoryScanProvider scans, BaselineEditorViewModel baseline)
    : ListEditorViewModel<PortsListEntry>(settings, files, dialogs, scans, baseline)
{
    protected override string ListKey => "Ports List";
    protected override string DefaultFileName => "ports-list.json";
    protected override (string One, string Many) Noun => ("port entry", "port entries");

    /// <summary>
    /// Blank ports give an empty name. Otherwise ports and protocol are joined with a slash, and a
    /// trailing slash is trimmed: "443" with "TCP" gives "443/TCP", while "443" with an empty or
    /// null protocol gives "443".
    /// </summary>
    protected override string NameOf(PortsListEntry entry) =>
        string.IsNullOrWhiteSpace(entry.Ports) ? "" : $"{entry.Ports}/{entry.Protocol}".TrimEnd('/');

    /// <summary>Protocol, ports and service, trimmed and lowercased, as the baseline matches them.</summary>
    protected override string KeyOf(PortsListEntry entry) =>
        $"{entry.Protocol?.Trim()}|{entry.Ports?.Trim()}|{entry.Service?.Trim()}".ToLowerInvariant();

    /// <summary>
    /// Scans supply no application or comments, so those are blank. A null hostname list becomes an
    /// empty one.
    /// </summary>
    protected override IEnumerable<PortsListEntry> Scanned(IInventoryScanProvider scans) =>
        scans.GetScannedPorts().Select(p => new PortsListEntry
        {
            Application = "", Protocol = p.Protocol, Service = p.Service, Ports = p.Ports, Comments = "", Hostnames = [.. p.Hostnames ?? []],
        });

    protected override PortsListEntry NewBlank() =>
        new() { Application = "", Protocol = "", Service = "", Ports = "", Comments = "" };

    /// <summary>
    /// Copies the dates and scan flag from the baseline rows; hostnames are not read from the
    /// document.
    /// </summary>
    protected override IEnumerable<PortsListEntry> ReadBaseline(BaselineDocument document) =>
        document.PortsList.Select(e => new PortsListEntry
        {
            Application = e.Application, Protocol = e.Protocol, Service = e.Service, Ports = e.Ports, Comments = e.Comments,
            IdentifiedByScan = e.IdentifiedByScan, DateAdded = e.DateAdded, DateRemoved = e.DateRemoved,
        });

    /// <summary>
    /// Null text fields are written as empty strings, so the baseline model never receives null
    /// text.
    /// </summary>
    protected override void WriteBaseline(BaselineDocument document, IEnumerable<PortsListEntry> entries) =>
        document.ReplacePortsList(entries.Select(e => new KitPort
        {
            Application = e.Application ?? "", Protocol = e.Protocol ?? "", Service = e.Service ?? "", Ports = e.Ports ?? "",
            Comments = e.Comments ?? "", IdentifiedByScan = e.IdentifiedByScan, DateAdded = e.DateAdded, DateRemoved = e.DateRemoved,
        }));

    /// <summary>
    /// Each key here must match a case in ApplyBulkField, or that field is offered but never
    /// applied. Protocol is a combo limited to TCP and UDP.
    /// </summary>
    protected override IEnumerable<BulkFieldViewModel> BulkFields() =>
    [
        new("application", "Application", BulkFieldKind.Text),
        new("protocol", "Protocol", BulkFieldKind.Combo, ["TCP", "UDP"]),
        new("service", "Service", BulkFieldKind.Text),
        new("ports", "Ports", BulkFieldKind.Text),
        new("comments", "Comments", BulkFieldKind.Text),
    ];

    protected override void ApplyBulkField(PortsListEntry entry, BulkFieldViewModel field)
    {
        // An unknown key leaves the entry unchanged.
        switch (field.Key)
        {
            case "application": entry.Application = field.TextValue; break;
            case "protocol": entry.Protocol = field.TextValue; break;
            case "service": entry.Service = field.TextValue; break;
            case "ports": entry.Ports = field.TextValue; break;
            case "comments": entry.Comments = field.TextValue; break;
        }
    }
}

public sealed partial class SlideColumnChoice : ObservableObject
{
    public SlideColumnChoice(string name, Action<SlideColumnChoice> toggled)
    {
        _toggled = toggled;
        Name = name;
    }

    public string Name { get; }

    [ObservableProperty]
    private bool _isSelected;

    private readonly Action<SlideColumnChoice> _toggled;
    private bool _quiet;

    /// <summary>
    /// Raises _quiet around the assignment so a change made from code does not call back as a user
    /// toggle. The generated setter calls OnIsSelectedChanged before returning, so the flag is
    /// cleared only after that call.
    /// </summary>
    public void Set(bool selected)
    {
        _quiet = true;
        IsSelected = selected;
        _quiet = false;
    }

    partial void OnIsSelectedChanged(bool value)
    {
        if (!_quiet) _toggled(this);
    }
}

public sealed class SlideColumnRow
{
    public SlideColumnRow(List<SlideColumnChoice> items) => Items = items;
    public List<SlideColumnChoice> Items { get; }
}

public sealed partial class SlideColumnGroup : ObservableObject
{
    public SlideColumnGroup(string name, List<SlideColumnChoice> columns)
    {
        Name    = name;
        Columns = columns;
        // The backing fields are set directly, so construction raises no change notifications.
        _isVisible = true;
        _rows      = [];
    }

    public string                 Name    { get; }
    public List<SlideColumnChoice> Columns { get; }

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private List<SlideColumnRow> _rows;

    /// <summary>
    /// A perRow below 1 is treated as 1. Five columns with perRow 2 give rows of 2, 2 and 1. Each
    /// call assigns a new list, so Rows raises a change.
    /// </summary>
    public void Layout(int perRow) => Rows =
        Columns.Chunk(Math.Max(1, perRow))
               .Select(c => new SlideColumnRow(c.ToList()))
               .ToList();
}
