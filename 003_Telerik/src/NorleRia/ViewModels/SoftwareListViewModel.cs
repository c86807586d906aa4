/*
 * Supplies the software-specific parts of the shared list editor. These cover how an entry is
 * named and keyed, how scanned applications become blank entries, and the choices for the combo
 * fields. They also cover copying entries to and from the baseline document's software list, and
 * the bulk-update fields with how each is applied. Entries match scanned software by trimmed name
 * alone. The option lists join the baseline's seeds with the values already in the list.
 */
using NorleRia.Services;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;
using VelriLio.Maui.Baseline.ViewModels;
using KitSoftware = VelriLio.Maui.Baseline.Models.SoftwareListEntry;
using SoftwareListEntry = NorleRia.Models.SoftwareListEntry;

namespace NorleRia.ViewModels;

/// <summary>
/// The Software List: the system's software, kept in a JSON file or in the open baseline, and
/// checked against the applications the loaded scans report.
/// </summary>
public sealed partial class SoftwareListViewModel(ISettingsService settings, IFileService files, IBaselineDialogService dialogs,
    IInventoryScanProvider scans, BaselineEditorViewModel baseline)
    : ListEditorViewModel<SoftwareListEntry>(settings, files, dialogs, scans, baseline)
{
    protected override string ListKey => "Software List";
    protected override string DefaultFileName => "software-list.json";
    /// <summary>
    /// The singular and plural forms, in that order.
    /// </summary>
    protected override (string One, string Many) Noun => ("software entry", "software entries");

    /// <summary>
    /// Unlike KeyOf, this keeps surrounding spaces, so it returns the name exactly as stored.
    /// </summary>
    protected override string NameOf(SoftwareListEntry entry) => entry.Software ?? "";

    /// <summary>The trimmed software name; the version is not part of the match.</summary>
    protected override string KeyOf(SoftwareListEntry entry) => (entry.Software ?? "").Trim();

    /// <summary>
    /// One blank entry per scanned application, with the name used as both Software and
    /// DisplayName. Hostnames is copied into a new list, and a null set becomes an empty list
    /// rather than null.
    /// </summary>
    protected override IEnumerable<SoftwareListEntry> Scanned(IInventoryScanProvider scans) =>
        scans.GetScannedSoftware().Select(s => Blank(s.Name, s.Name, s.Version, [.. s.Hostnames ?? []]));

    /// <summary>
    /// A hand-added entry has every text field empty and Hostnames left null.
    /// </summary>
    protected override SoftwareListEntry NewBlank() => Blank("", "", "");

    /// <summary>
    /// Text fields start as "" rather than null. OnSoftwareList, Critical and the dates keep their
    /// defaults.
    /// </summary>
    private static SoftwareListEntry Blank(string software, string displayName, string version, List<string>? hostnames = null) => new()
    {
        Software = software, DisplayName = displayName, Version = version, Hostnames = hostnames, SoftwareType = "", SoftwareVendor = "",
        ApprovalStatus = "", Location = "", Purpose = "",
    };

    // The drawer's and bulk update's choices: the baseline's seeds and values, plus those in this list.
    public IReadOnlyList<string> SoftwareTypeOptions => Options(Baseline.SoftwareTypeOptions, e => e.SoftwareType);
    public IReadOnlyList<string> SoftwareVendorOptions => Options(Baseline.SoftwareVendorOptions, e => e.SoftwareVendor);
    public IReadOnlyList<string> ApprovalStatusOptions => Options(Baseline.ApprovalStatusOptions, e => e.ApprovalStatus);
    public IReadOnlyList<string> SoftwareLocationOptions => Options(Baseline.SoftwareLocationOptions, e => e.Location);

    /// <summary>
    /// Example: seeds "COTS" and "cots " plus entry values "Freeware", "" and null. Trimming and
    /// dropping empties leaves COTS, cots, Freeware. Case-insensitive Distinct keeps the first
    /// seen, "COTS", so a seed's casing wins over the list's. Sorting then gives COTS, Freeware. A
    /// new list is built on every read.
    /// </summary>
    private List<string> Options(IEnumerable<string> seeds, Func<SoftwareListEntry, string> selector) =>
        seeds.Concat(Entries.Select(e => selector(e) ?? ""))
            .Select(v => v.Trim())
            .Where(v => v.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Raises a change for all four choice lists so bound pickers read them again, and each read
    /// rebuilds its list.
    /// </summary>
    protected override void OnOptionsChanged()
    {
        OnPropertyChanged(nameof(SoftwareTypeOptions));
        OnPropertyChanged(nameof(SoftwareVendorOptions));
        OnPropertyChanged(nameof(ApprovalStatusOptions));
        OnPropertyChanged(nameof(SoftwareLocationOptions));
    }

    /// <summary>
    /// Copies every field the baseline row carries. Hostnames is not set here, so it keeps its
    /// default.
    /// </summary>
    protected override IEnumerable<SoftwareListEntry> ReadBaseline(BaselineDocument document) =>
        document.SoftwareList.Select(e => new SoftwareListEntry
        {
            Software = e.Software, DisplayName = e.DisplayName, Version = e.Version, OnSoftwareList = e.OnSoftwareList,
            SoftwareType = e.SoftwareType, SoftwareVendor = e.SoftwareVendor, ApprovalStatus = e.ApprovalStatus,
            EndOfLifeDate = e.EndOfLifeDate, Critical = e.Critical, Location = e.Location, Purpose = e.Purpose,
            IdentifiedByScan = e.IdentifiedByScan, DateAdded = e.DateAdded, DateRemoved = e.DateRemoved,
        });

    /// <summary>
    /// Null text becomes "" on the way out, and Hostnames is not written. The whole mapped sequence
    /// goes to ReplaceSoftwareList in one call.
    /// </summary>
    protected override void WriteBaseline(BaselineDocument document, IEnumerable<SoftwareListEntry> entries) =>
        document.ReplaceSoftwareList(entries.Select(e => new KitSoftware
        {
            Software = e.Software ?? "", DisplayName = e.DisplayName ?? "", Version = e.Version ?? "",
            OnSoftwareList = e.OnSoftwareList, SoftwareType = e.SoftwareType ?? "", SoftwareVendor = e.SoftwareVendor ?? "",
            ApprovalStatus = e.ApprovalStatus ?? "", EndOfLifeDate = e.EndOfLifeDate, Critical = e.Critical,
            Location = e.Location ?? "", Purpose = e.Purpose ?? "",
            IdentifiedByScan = e.IdentifiedByScan, DateAdded = e.DateAdded, DateRemoved = e.DateRemoved,
        }));

    /// <summary>
    /// Each key must match a case in ApplyBulkField. The combo choices are taken from the option
    /// lists at the moment these fields are built.
    /// </summary>
    protected override IEnumerable<BulkFieldViewModel> BulkFields() =>
    [
        new("onList", "On Software List", BulkFieldKind.Bool),
        new("type", "Software Type", BulkFieldKind.Combo, SoftwareTypeOptions),
        new("vendor", "Software Vendor", BulkFieldKind.Combo, SoftwareVendorOptions),
        new("approval", "Approval Status", BulkFieldKind.Combo, ApprovalStatusOptions),
        new("eol", "End of Life", BulkFieldKind.Date),
        new("critical", "Critical?", BulkFieldKind.Bool),
        new("location", "Location", BulkFieldKind.Combo, SoftwareLocationOptions),
        new("purpose", "Purpose", BulkFieldKind.Text),
    ];

    /// <summary>
    /// A key with no case leaves the entry unchanged. Text values are assigned as given, with no
    /// trimming.
    /// </summary>
    protected override void ApplyBulkField(SoftwareListEntry entry, BulkFieldViewModel field)
    {
        switch (field.Key)
        {
            case "onList": entry.OnSoftwareList = field.BoolValue; break;
            case "type": entry.SoftwareType = field.TextValue; break;
            case "vendor": entry.SoftwareVendor = field.TextValue; break;
            case "approval": entry.ApprovalStatus = field.TextValue; break;
            case "eol": entry.EndOfLifeDate = field.DateValue; break;
            case "critical": entry.Critical = field.BoolValue; break;
            case "location": entry.Location = field.TextValue; break;
            case "purpose": entry.Purpose = field.TextValue; break;
        }
    }
}
