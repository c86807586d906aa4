/*
 * Drives a side panel that bulk-edits host details and a checklist entry's Site/Instance across
 * the selected grid rows, and adds a checklist template to each selected host. The constructor
 * gathers the distinct hosts, builds one field row per editable value seeded from the first host,
 * then arms the rows so only later user edits set Apply. ApplyHostInfoAsync writes each applied,
 * visible field to the single row's entry, the first host, or every distinct host, then refreshes
 * and closes. BeginAdd adds the template to hosts without a matching entry at once and keeps the
 * template, label and count for ConfirmConflicts or SkipConflicts to finish the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.Services;

namespace VelriLio.Maui.Baseline.ViewModels;

// Drives the "Update Selection" side panel: bulk-edit the host info / checklist-selection fields across
// the selected rows, and add battery checklist(s) (one-off batteries or library STIGs) to each selected
// host. A thin UI over BaselineOperations' bulk-edit and battery-management helpers.
public sealed partial class UpdateSelectionViewModel : ObservableObject
{
    /// <summary>
    /// Choices for the Asset Type picker.
    /// </summary>
    private static readonly IReadOnlyList<string> AssetTypeOptions = new[] { "Computing", "Non-Computing" };
    /// <summary>
    /// The leading empty string gives the Yes/No pickers a blank choice, so a host with no value
    /// still matches an option.
    /// </summary>
    private static readonly IReadOnlyList<string> YesNoOptions = new[] { "", "Yes", "No" };

    private readonly BaselineDocument _document;
    private readonly IBaselineDialogService _dialogs;
    private readonly Action _onChanged;
    private readonly Action _onClosed;

    // Every distinct host across the selected rows, and the host to borrow own-entry details
    // (name/IP/MAC/...) from when no single host is selected.
    private readonly IReadOnlyList<BaselineHost> _distinctHosts;
    /// <summary>
    /// The first distinct host supplies every seeded value and receives the Hostname and
    /// IP/MAC/FQDN edits; an empty selection would throw when it is indexed in the constructor.
    /// </summary>
    private readonly BaselineHost _primaryHost;

    // When set, only a single row's checklist is bulk-editable (exactly one selected row).
    private readonly bool _singleRow;
    /// <summary>
    /// Both are set only when exactly one row is selected and stay null otherwise.
    /// </summary>
    private readonly BaselineHost? _singleRowHost;
    private readonly StigEntry? _singleRowEntry;

    // Add-battery tab state.
    private readonly List<StigLibraryEntry> _allLibrary;
    /// <summary>
    /// These hold the template passed to BeginAdd, so it must run before ConfirmConflicts
    /// dereferences the template.
    /// </summary>
    private StigEntry? _pendingTemplate;
    private string _pendingLabel = "";
    private int _pendingAddedCount;

    /// <summary>
    /// Rows appear in the order BuildFields adds them, and Field() looks them up by BaselineField.
    /// </summary>
    public ObservableCollection<UpdateFieldViewModel> Fields { get; } = new();
    public ObservableCollection<StigLibraryEntry> LibraryEntries { get; } = new();
    public ObservableCollection<AddConflictViewModel> Conflicts { get; } = new();

    public IReadOnlyList<OneOffBattery> OneOffBatteries => OneOffBattery.BuiltIn;
    public string SelectionSummary { get; }

    /// <summary>
    /// Tab 0 is host info and tab 1 is add; the notifications keep the two derived flags in sync.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsHostInfoTab)), NotifyPropertyChangedFor(nameof(IsAddTab))]
    public partial int SelectedTab { get; set; }

    public bool IsHostInfoTab => SelectedTab == 0;
    public bool IsAddTab => SelectedTab == 1;

    [ObservableProperty] public partial string LibraryFilter { get; set; } = "";
    [ObservableProperty] public partial StigLibraryEntry? SelectedLibraryEntry { get; set; }
    [ObservableProperty] public partial bool AddWebOrDb { get; set; }
    [ObservableProperty] public partial string AddSite { get; set; } = "";
    [ObservableProperty] public partial string AddInstance { get; set; } = "";

    [ObservableProperty] public partial bool HasConflicts { get; set; }
    [ObservableProperty] public partial string ConflictPrompt { get; set; } = "";
    [ObservableProperty] public partial string StatusMessage { get; set; } = "";

    // `onChanged` is invoked after any successful mutation so the caller can refresh the grid and title.
    // `onClosed` is invoked when the panel should remove itself (Close button, or a bulk edit applied).
    public UpdateSelectionViewModel(BaselineDocument document, IReadOnlyList<BaselineRowViewModel> selectedRows,
        IReadOnlyList<StigLibraryEntry> libraryEntries, IBaselineDialogService dialogs, Action onChanged, Action onClosed)
    {
        _document = document;
        _dialogs = dialogs;
        _onChanged = onChanged;
        _onClosed = onClosed;

        // Rows that share a host collapse to one entry under the host type's equality, so three
        // rows on two hosts give two entries.
        _distinctHosts = selectedRows.Select(r => r.Host).Distinct().ToList();
        _primaryHost = _distinctHosts[0];

        // This counts rows, not hosts: two rows on one host have a single distinct host but no
        // single row, so Hostname is editable while Site/Instance stay hidden.
        _singleRow = selectedRows.Count == 1;
        if (_singleRow)
        {
            _singleRowHost = selectedRows[0].Host;
            _singleRowEntry = selectedRows[0].Stig;
        }
        _allLibrary = libraryEntries.ToList();

        // For example, 3 rows on 1 host read "3 row(s), 1 host", and 3 rows on 2 hosts read "3
        // rows, 2 hosts".
        SelectionSummary = _distinctHosts.Count == 1
            ? $"{selectedRows.Count} row(s), 1 host"
            : $"{selectedRows.Count} rows, {_distinctHosts.Count} hosts";

        // This must follow the assignments above, because the seeded values and visibility read
        // _primaryHost, _singleRowEntry and _distinctHosts.
        BuildFields();
        ApplyLibraryFilter(); // populate LibraryEntries before the user ever types into the filter
    }

    /// <summary>
    /// The library list is rebuilt on every keystroke in the filter.
    /// </summary>
    partial void OnLibraryFilterChanged(string value) => ApplyLibraryFilter();

    [RelayCommand] private void SelectHostInfoTab() => SelectedTab = 0;
    [RelayCommand] private void SelectAddTab() => SelectedTab = 1;
    [RelayCommand] private void Close() => _onClosed();

    [RelayCommand]
    private async Task ApplyHostInfoAsync()
    {
        // This counts written fields, not hosts touched; zero shows an alert and leaves the panel
        // open.
        var applied = 0;

        if (_singleRow && _singleRowEntry is not null && _singleRowHost is not null)
        {
            var siteField = Field(BaselineField.Site);
            var instanceField = Field(BaselineField.Instance);
            var webField = Field(BaselineField.WebOrDb);

            // An unapplied value falls back to the entry's current one, so the duplicate check
            // sees the full identity; changing Site to "A" with Instance "X" checks Id, "A" and
            // "X".
            var newSite = siteField?.Apply == true ? siteField.TextValue : _singleRowEntry!.Site;
            var newInstance = instanceField?.Apply == true ? instanceField.TextValue : _singleRowEntry!.Instance;

            if ((siteField?.Apply == true || instanceField?.Apply == true) &&
                WouldDuplicate(_singleRowHost!, _singleRowEntry, _singleRowEntry.Id, newSite, newInstance))
            {
                // Only the Site and Instance edits are dropped here; an applied Web/DB value below
                // is still written.
                await _dialogs.ShowAlertAsync("Cannot Create Duplicate Entry",
                    "Editing Site/Instance would create a duplicate of an existing checklist on this host.");
            }
            else
            {
                if (siteField?.Apply == true) { _singleRowEntry!.Site = newSite; applied++; }
                if (instanceField?.Apply == true) { _singleRowEntry!.Instance = newInstance; applied++; }
            }

            if (webField?.Apply == true) { _singleRowEntry!.WebOrDb = webField.BoolValue; applied++; }
            // An entry with a non-blank Site or Instance is forced back to WebOrDb true, even if
            // the user just unchecked it.
            if (_singleRowEntry!.WebOrDb == false && (!string.IsNullOrWhiteSpace(_singleRowEntry.Site) || !string.IsNullOrWhiteSpace(_singleRowEntry.Instance)))
                _singleRowEntry.WebOrDb = true;
        }

        var hostnameField = Field(BaselineField.Hostname);
        // The IsVisible check keeps the name from being written unless exactly one distinct host
        // is selected.
        if (hostnameField?.Apply == true && hostnameField.IsVisible)
        {
            // The name is trimmed, and a lookup that finds _primaryHost itself is not a collision,
            // so saving the host's current name passes.
            var newName = hostnameField.TextValue.Trim();
            if (string.IsNullOrWhiteSpace(newName))
                await _dialogs.ShowAlertAsync("No Hostname", "Hostname cannot be empty.");
            else if (NameCollides(newName, _primaryHost))
                await _dialogs.ShowAlertAsync("Hostname In Use", $"Another host named \"{newName}\" already exists in this baseline.");
            else { _primaryHost.Name = newName; applied++; }
        }

        // Own-entry, host-specific fields: only applied when every selected row is one host (IsVisible is
        // only ever true in that case for these), so _primaryHost is effectively "the host".
        foreach (var field in Fields.Where(f => f.Apply && f.IsVisible && IsHostSpecific(f.Field)))
        {
            // IP, MAC and FQDN go only to the first host; Hostname is excluded from IsHostSpecific
            // because it was written to Name above.
            SetInfoField(_primaryHost.Info, field.Field, field.TextValue);
            applied++;
        }

        // Shared metadata applied to every distinct host across the selected rows.
        foreach (var field in Fields.Where(f => f.Apply && f.IsVisible && IsShared(f.Field)))
        {
            // Each shared value is copied to every distinct host but counted once, so one field
            // over three hosts adds 1 to applied.
            foreach (var h in _distinctHosts)
                SetInfoField(h.Info, field.Field, field.TextValue);
            applied++;
        }

        if (applied == 0)
        {
            await _dialogs.ShowAlertAsync("Nothing Selected", "Check the box next to each field you want to update.");
            return;
        }

        // The grid refreshes first, then the panel closes; both run only after at least one write.
        _onChanged();
        _onClosed();
    }

    [RelayCommand]
    private void AddOneOff(OneOffBattery oneOff) => BeginAdd(oneOff.CreateTemplate(), oneOff.Label);

    [RelayCommand]
    private async Task AddFromLibraryAsync()
    {
        if (SelectedLibraryEntry is null)
        {
            await _dialogs.ShowAlertAsync("No STIG Selected", "Select a STIG from the library first.");
            return;
        }
        // Site and Instance are trimmed before they form the template's identity used in the
        // conflict check.
        var template = BaselineOperations.BuildLibraryBattery(SelectedLibraryEntry, AddWebOrDb, AddSite.Trim(), AddInstance.Trim());
        BeginAdd(template, SelectedLibraryEntry.StigId);
    }

    [RelayCommand]
    private void ConfirmConflicts()
    {
        // Only conflicts the user ticked receive the stored template; unticked ones are left
        // alone.
        var chosen = Conflicts.Where(c => c.AddAnyway).ToList();
        foreach (var c in chosen)
            BaselineOperations.AddBattery(c.Host, _pendingTemplate!);
        // For example, 3 hosts added at once plus 1 of 2 conflicts ticked reports "Added … to 4
        // host(s)."
        var total = _pendingAddedCount + chosen.Count;
        EndConflicts();
        Finish($"Added {_pendingLabel} to {total} host(s).");
    }

    [RelayCommand]
    private void SkipConflicts()
    {
        // The count is read before EndConflicts clears the collection.
        var skipped = Conflicts.Count;
        EndConflicts();
        // With 0 hosts added at once, every selected host already had the entry, so the second
        // message is used.
        Finish(_pendingAddedCount > 0
            ? $"Added {_pendingLabel} to {_pendingAddedCount} host(s); skipped {skipped} already present."
            : $"{_pendingLabel} already present on all selected hosts — nothing added.");
    }

    // Adds `template` to every selected host that doesn't already have that
    // Id/Site/Instance; hosts that do become a pending conflict list for the user to resolve.
    private void BeginAdd(StigEntry template, string label)
    {
        // Hosts without a matching entry get the template immediately, before the user resolves
        // any conflicts.
        var (toAdd, conflicts) = BaselineOperations.ClassifyForAdd(_distinctHosts, template.Id, template.Site, template.Instance);
        foreach (var host in toAdd)
            BaselineOperations.AddBattery(host, template);

        _pendingTemplate = template;
        _pendingLabel = label;
        // The label and count are kept so ConfirmConflicts and SkipConflicts can report totals
        // after this method returns.
        _pendingAddedCount = toAdd.Count;

        if (conflicts.Count > 0)
        {
            // The list is cleared before refilling so a previous add's conflicts don't linger.
            Conflicts.Clear();
            foreach (var c in conflicts)
                Conflicts.Add(new AddConflictViewModel(c));
            ConflictPrompt = $"{label} is already on {conflicts.Count} of the selected host(s) with the same Site/Instance. " +
                             "Check any you want to add it to again (e.g. a different Web/DB instance), or skip them.";
            HasConflicts = true;
            // The grid refreshes now for hosts already changed; Finish refreshes again once the
            // conflicts are settled.
            if (toAdd.Count > 0) _onChanged();
        }
        else
        {
            Finish($"Added {label} to {toAdd.Count} host(s).");
        }
    }

    private void EndConflicts()
    {
        // Hiding the prompt and emptying the list together returns the add tab to its normal
        // state.
        HasConflicts = false;
        Conflicts.Clear();
    }

    /// <summary>
    /// Unlike a host-info apply, this refreshes and shows a status but keeps the panel open.
    /// </summary>
    private void Finish(string status)
    {
        _onChanged();
        StatusMessage = status;
    }

    private void ApplyLibraryFilter()
    {
        // The visible list is rebuilt from the full library; a filter of " win " is trimmed to
        // "win" and matches StigId, Title or Filename ignoring case.
        LibraryEntries.Clear();
        var filter = LibraryFilter.Trim();
        var filtered = string.IsNullOrEmpty(filter)
            ? _allLibrary
            : _allLibrary.Where(e =>
                e.StigId.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                e.Title.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                e.Filename.Contains(filter, StringComparison.OrdinalIgnoreCase));
        foreach (var entry in filtered)
            LibraryEntries.Add(entry);
    }

    /// <summary>
    /// All seeds come from the first host, so with several hosts the shared fields show its values,
    /// and applying writes that text to every host; without a single row the checklist fields start
    /// as false and empty.
    /// </summary>
    private void BuildFields()
    {
        AddText(BaselineField.Hostname, "Hostname", _primaryHost.Name, hostSpecific: true);
        AddText(BaselineField.Ip, "Host IP", _primaryHost.Info.Ip, hostSpecific: true);
        AddText(BaselineField.Mac, "MAC", _primaryHost.Info.Mac, hostSpecific: true);
        AddText(BaselineField.Fqdn, "FQDN", _primaryHost.Info.Fqdn, hostSpecific: true);
        AddText(BaselineField.TargetComment, "Target Comment", _primaryHost.Info.TargetComment);
        AddPicker(BaselineField.AssetType, "Asset Type", _primaryHost.Info.AssetType, AssetTypeOptions);
        AddText(BaselineField.Os, "OS", _primaryHost.Info.Os);
        AddCombo(BaselineField.Manufacturer, "Manufacturer", _primaryHost.Info.Manufacturer, DistinctValues(h => h.Info.Manufacturer));
        AddCombo(BaselineField.Model, "Model Number", _primaryHost.Info.Model, DistinctValues(h => h.Info.Model));
        AddCombo(BaselineField.Firmware, "Firmware Version", _primaryHost.Info.Firmware, DistinctValues(h => h.Info.Firmware));
        AddCombo(BaselineField.Location, "Location", _primaryHost.Info.Location, DistinctValues(h => h.Info.Location));
        AddPicker(BaselineField.IaEnabled, "IA Enabled", _primaryHost.Info.IaEnabled, YesNoOptions);
        AddPicker(BaselineField.Nsa, "NSA Approved", _primaryHost.Info.Nsa, YesNoOptions);
        AddPicker(BaselineField.Virtual, "Virtual", _primaryHost.Info.Virtual, YesNoOptions);
        AddBool(BaselineField.WebOrDb, "Web or Database", _singleRowEntry?.WebOrDb ?? false);
        AddText(BaselineField.Site, "Site", _singleRowEntry?.Site ?? "", checklist: true);
        AddText(BaselineField.Instance, "Instance", _singleRowEntry?.Instance ?? "", checklist: true);

        // Arm every field only after its initial value is set above, so seeding the values
        // doesn't mark any field as applied.
        foreach (var field in Fields)
            field.Arm();
    }

    /// <summary>
    /// The initializer sets TextValue without SeedInitial, so the row's recorded initial text stays
    /// empty; after arming, any non-blank value that differs from the empty string once trimmed
    /// marks it applied.
    /// </summary>
    private void AddText(BaselineField field, string label, string value, bool hostSpecific = false, bool checklist = false)
        => Fields.Add(new UpdateFieldViewModel(field, label, UpdateFieldKind.Text) { TextValue = value, IsVisible = Visible(hostSpecific, checklist) });

    // Manufacturer/Model/Firmware/Location can all be far more than a handful of distinct values in a
    // busy network — populate the field's dropdown with the document's existing values (sorted,
    // case-insensitive, deduplicated, blanks ignored) while keeping it an editable picker so a brand
    // new value is still reachable.
    private void AddCombo(BaselineField field, string label, string value, IReadOnlyList<string> options)
        => Fields.Add(new UpdateFieldViewModel(field, label, UpdateFieldKind.Combo, options) { TextValue = value, IsVisible = true });

    /// <summary>
    /// Values come from every host in the document, not just the selection; " Dell ", "dell" and ""
    /// yield one entry, with the first casing seen kept.
    /// </summary>
    private IReadOnlyList<string> DistinctValues(Func<BaselineHost, string?> selector)
        => _document.Hosts.Select(h => selector(h)?.Trim() ?? string.Empty)
            .Where(v => v.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Pickers are always visible because their fields are shared metadata.
    /// </summary>
    private void AddPicker(BaselineField field, string label, string value, IReadOnlyList<string> options)
        => Fields.Add(new UpdateFieldViewModel(field, label, UpdateFieldKind.Picker, options) { TextValue = value, IsVisible = true });

    /// <summary>
    /// The bool is seeded before arming, so the initial value does not set Apply.
    /// </summary>
    private void AddBool(BaselineField field, string label, bool value)
        => Fields.Add(new UpdateFieldViewModel(field, label, UpdateFieldKind.Bool) { BoolValue = value, IsVisible = Visible(false, checklist: true) });

    // Own-entry, host-specific fields (Hostname/IP/MAC/FQDN) are only editable with a single host
    // selected; checklist-selection fields (Web or Database / Site / Instance) only with exactly one
    // selected row that isn't the ACAS checklist; everything else is shared metadata, always visible.
    private bool Visible(bool hostSpecific, bool checklist)
        => checklist
            ? _singleRow && _singleRowEntry?.Id != "Assured Compliance Assessment Solution (ACAS)"
            : !hostSpecific || _distinctHosts.Count == 1;

    /// <summary>
    /// Returns null when no row has that field, which is why callers use ?. and compare Apply with
    /// true.
    /// </summary>
    private UpdateFieldViewModel? Field(BaselineField field)
        => Fields.FirstOrDefault(f => f.Field == field);

    /// <summary>
    /// Hostname is left out on purpose since it maps to the host's Name, which SetInfoField has no
    /// case for.
    /// </summary>
    private static bool IsHostSpecific(BaselineField f) => f is BaselineField.Ip or BaselineField.Mac or BaselineField.Fqdn;
    /// <summary>
    /// These are the fields copied to every distinct host rather than only the first one.
    /// </summary>
    private static bool IsShared(BaselineField f) => f is BaselineField.TargetComment or BaselineField.AssetType or BaselineField.Os or BaselineField.Manufacturer
        or BaselineField.Model or BaselineField.Firmware or BaselineField.Location or BaselineField.IaEnabled or BaselineField.Nsa or BaselineField.Virtual;

    private bool NameCollides(string name, BaselineHost self)
    {
        // A match that is the host being renamed does not count as a collision.
        var other = BaselineOperations.FindHost(_document, name);
        return other is not null && !ReferenceEquals(other, self);
    }

    private static bool WouldDuplicate(BaselineHost host, StigEntry self, string id, string site, string instance)
        => host.Stigs.Any(s => !ReferenceEquals(s, self) && s.MatchesIdentity(id, site, instance));

    private static void SetInfoField(HostInfo info, BaselineField field, string value)
    {
        // Fields with no case here, such as Hostname, Site, Instance and WebOrDb, are ignored
        // silently.
        switch (field)
        {
            case BaselineField.Ip: info.Ip = value; break;
            case BaselineField.Mac: info.Mac = value; break;
            case BaselineField.Fqdn: info.Fqdn = value; break;
            case BaselineField.TargetComment: info.TargetComment = value; break;
            case BaselineField.AssetType: info.AssetType = value; break;
            case BaselineField.Os: info.Os = value; break;
            case BaselineField.Manufacturer: info.Manufacturer = value; break;
            case BaselineField.Model: info.Model = value; break;
            case BaselineField.Firmware: info.Firmware = value; break;
            case BaselineField.Location: info.Location = value; break;
            case BaselineField.IaEnabled: info.IaEnabled = value; break;
            case BaselineField.Nsa: info.Nsa = value; break;
            case BaselineField.Virtual: info.Virtual = value; break;
        }
    }
}
