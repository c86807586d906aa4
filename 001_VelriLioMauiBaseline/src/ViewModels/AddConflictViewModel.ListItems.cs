using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

/// <summary>
/// An editable row in the baseline software editor: the domain entry plus
/// two-way bindable columns. The domain object is the single source of truth —
/// every column's setter writes through to it.
/// </summary>
public sealed partial class SoftwareItemViewModel : ObservableObject
{
    /// <summary>
    /// Called after every write to Entry, whether from a column edit or from SetRemoved.
    /// </summary>
    private readonly Action _onEdited;

    // Blocks the property initializers below from writing back to the very
    // object they were just read from during construction.
    private bool _suppress;

    public SoftwareItemViewModel(SoftwareListEntry entry, Action onEdited)
    {
        Entry = entry;
        _onEdited = onEdited;

        // Without this flag, each assignment below would fire its On...Changed hook, write the
        // value back into the entry and call _onEdited, so merely loading a row would report it as
        // edited.
        _suppress = true;        // populate without triggering writes
        Software = entry.Software;
        DisplayName = entry.DisplayName;
        Version = entry.Version;
        OnSoftwareList = entry.OnSoftwareList;
        SoftwareType = entry.SoftwareType;
        SoftwareVendor = entry.SoftwareVendor;
        ApprovalStatus = entry.ApprovalStatus;
        EndOfLifeDate = entry.EndOfLifeDate;
        Critical = entry.Critical;
        Location = entry.Location;
        Purpose = entry.Purpose;
        // From here on, every column change writes through to Entry and reports the edit.
        _suppress = false;
    }

    public SoftwareListEntry Entry { get; }

    // Read-only projections of the entry's scan state.
    public bool IdentifiedByScan => Entry.IdentifiedByScan;
    /// <summary>
    /// Key columns can be edited only for entries that the scan did not identify.
    /// </summary>
    public bool KeyEditable => !Entry.IdentifiedByScan;

    // Surfaced read-only; date removed is stamped by SetRemoved.
    public DateTime? DateAdded => Entry.DateAdded;
    public DateTime? DateRemoved => Entry.DateRemoved;
    public bool IsRemoved => Entry.DateRemoved.HasValue;

    [ObservableProperty] private string? _software;
    [ObservableProperty] private string? _displayName;
    [ObservableProperty] private string? _version;
    [ObservableProperty] private bool _onSoftwareList;
    [ObservableProperty] private string? _softwareType;
    [ObservableProperty] private string? _softwareVendor;
    [ObservableProperty] private string? _approvalStatus;
    [ObservableProperty] private DateTime? _endOfLifeDate;
    [ObservableProperty] private bool _critical;
    [ObservableProperty] private string? _location;
    [ObservableProperty] private string? _purpose;

    // Display text for the Critical column.
    public string CriticalDisplay => Critical ? "Yes" : "No";

    /// <summary>
    /// The generated setters skip these hooks when the new value equals the current one, so
    /// re-entering the same text neither writes nor reports an edit.
    /// </summary>
    partial void OnSoftwareChanged(string? v) => Apply(() => Entry.Software = v);
    partial void OnDisplayNameChanged(string? v) => Apply(() => Entry.DisplayName = v);
    partial void OnVersionChanged(string? v) => Apply(() => Entry.Version = v);
    partial void OnOnSoftwareListChanged(bool v) => Apply(() => Entry.OnSoftwareList = v);
    partial void OnSoftwareTypeChanged(string? v) => Apply(() => Entry.SoftwareType = v);
    partial void OnSoftwareVendorChanged(string? v) => Apply(() => Entry.SoftwareVendor = v);
    partial void OnApprovalStatusChanged(string? v) => Apply(() => Entry.ApprovalStatus = v);
    partial void OnEndOfLifeDateChanged(DateTime? v) => Apply(() => Entry.EndOfLifeDate = v);
    partial void OnCriticalChanged(bool v)
    {
        Apply(() => Entry.Critical = v);
        // CriticalDisplay is derived from Critical and gets no generated notification, so it has
        // to be raised here.
        OnPropertyChanged(nameof(CriticalDisplay));
    }
    partial void OnLocationChanged(string? v) => Apply(() => Entry.Location = v);
    partial void OnPurposeChanged(string? v) => Apply(() => Entry.Purpose = v);

    public void SetRemoved(bool removed)
    {
        // DateTime.Today carries only the local date, with the time at midnight. Marking an
        // already-removed row again stamps today's date again, and clearing the mark sets the date
        // to null.
        Entry.DateRemoved = removed ? DateTime.Today : null;
        OnPropertyChanged(nameof(DateRemoved));
        OnPropertyChanged(nameof(IsRemoved));
        // This always reports an edit, even when the removed state did not change.
        _onEdited();
    }

    private void Apply(Action write)
    {
        // While construction is populating the columns, skip both the write-back and the edit
        // report.
        if (_suppress) return;
        write();
        _onEdited();
    }
}

/// <summary>
/// The ports counterpart to <see cref="SoftwareItemViewModel"/>: an editable row
/// in the baseline ports editor, two-way bound to its <see cref="PortsListEntry"/>.
/// </summary>
public sealed partial class PortItemViewModel : ObservableObject
{
    private readonly Action _onEdited;
    private bool _suppress;

    public PortItemViewModel(PortsListEntry entry, Action onEdited)
    {
        Entry = entry;
        _onEdited = onEdited;

        // Suppression stops the initial copy from writing back into the entry or reporting an
        // edit.
        _suppress = true;
        Application = entry.Application;
        Protocol = entry.Protocol;
        Service = entry.Service;
        Ports = entry.Ports;
        Comments = entry.Comments;
        _suppress = false;
    }

    public PortsListEntry Entry { get; }

    public bool IdentifiedByScan => Entry.IdentifiedByScan;

    // Surfaced read-only; date removed is stamped by SetRemoved.
    public DateTime? DateAdded => Entry.DateAdded;
    public DateTime? DateRemoved => Entry.DateRemoved;
    public bool IsRemoved => Entry.DateRemoved.HasValue;

    [ObservableProperty] private string? _application;
    [ObservableProperty] private string? _protocol;
    [ObservableProperty] private string? _service;
    [ObservableProperty] private string? _ports;
    [ObservableProperty] private string? _comments;

    partial void OnApplicationChanged(string? v) => Apply(() => Entry.Application = v);
    partial void OnProtocolChanged(string? v) => Apply(() => Entry.Protocol = v);
    partial void OnServiceChanged(string? v) => Apply(() => Entry.Service = v);
    partial void OnPortsChanged(string? v) => Apply(() => Entry.Ports = v);
    partial void OnCommentsChanged(string? v) => Apply(() => Entry.Comments = v);

    public void SetRemoved(bool removed)
    {
        // Only the date is stamped, with the time at midnight. Clearing the mark sets the date to
        // null.
        Entry.DateRemoved = removed ? DateTime.Today : null;
        OnPropertyChanged(nameof(DateRemoved));
        OnPropertyChanged(nameof(IsRemoved));
        // This always reports an edit, even when the removed state did not change.
        _onEdited();
    }

    private void Apply(Action write)
    {
        if (_suppress) return;
        write();
        _onEdited();
    }
}
