/*
 * Drives the exception editor drawer, the Add Exception picker, the test plan drawer, and the bulk
 * update and delete actions for the exceptions, software and ports grids. Changes to a grid's
 * selection re-query the CanExecute of its commands. A bulk update opens a ListBulkUpdateViewModel
 * whose apply callback writes field values into a snapshot of the selected rows and reports one
 * structural change. A delete asks for confirmation through _dialogs, removes the rows from the
 * Document lists, then clears the selection and the matching editor. Option lists for combo fields
 * merge fixed seed values with values already present in the document's software list.
 */
using System.Collections.Specialized;
using System.Linq;
using VelriLio.Maui.Baseline.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelriLio.Maui.Baseline.ViewModels;

public sealed partial class BaselineEditorViewModel
{
    [ObservableProperty]
    public partial string? ExceptionEditorPluginName { get; set; }

    [ObservableProperty]
    public partial string? ExceptionEditorPluginOutput { get; set; }

    /// <summary>
    /// Non-null only while the bulk update dialog is shown; each dialog's close callback sets it
    /// back to null.
    /// </summary>
    [ObservableProperty]
    public partial ListBulkUpdateViewModel? ListBulkUpdate { get; set; }

    [RelayCommand]
    private void OpenExceptionEditor(ExceptionEntry entry)
    {
        // _loadingExceptionEditor is true only while the fields below are filled from the entry.
        // _exceptionEditorDirty is reset after those assignments, so opening the editor never
        // counts as an edit by itself.
        _loadingExceptionEditor = true;
        ExceptionEditorItem = entry;
        // Maps the stored type code to its display text; a null or unrecognised code shows as "Not
        // Defined".
        ExceptionEditorTypeDisplay = entry.Type switch
        {
            "documented" => "Documented",
            "falsepositive" => "False Positive",
            "misleading" => "Misleading",
            _ => "Not Defined",
        };
        ExceptionEditorComment = entry.Comment;
        // FindingLookup is optional. If it is unset or finds nothing, severity and plugin fields
        // become empty strings rather than null.
        var finding = _options.FindingLookup?.Invoke(entry.Id);
        ExceptionEditorSeverity = finding?.DodSeverity ?? "";
        ExceptionEditorPluginName = finding?.PluginName ?? "";
        ExceptionEditorPluginOutput = finding?.PluginOutput ?? "";
        _exceptionEditorDirty = false;
        _loadingExceptionEditor = false;
    }

    [RelayCommand]
    private void CloseExceptionEditor()
    {
        // Only a dirty editor records a change, with a message naming the entry's Id; closing an
        // unchanged editor records nothing.
        if (ExceptionEditorItem is not null && _exceptionEditorDirty)
            AfterStructuralChange($"Updated exception {ExceptionEditorItem.Id}.");

        ExceptionEditorItem = null;
    }

    /// <summary>
    /// CanExecute predicates for the bulk commands: a document must be loaded and the grid must
    /// have at least one selected row.
    /// </summary>
    private bool HasExceptionSelection() => HasDocument && SelectedExceptions.Count > 0;
    private bool HasSoftwareSelection() => HasDocument && SelectedSoftware.Count > 0;
    private bool HasPortsSelection() => HasDocument && SelectedPorts.Count > 0;

    /// <summary>
    /// Re-queries CanExecute so the grid's update and delete buttons follow the selection as it
    /// changes.
    /// </summary>
    private void OnSelectedExceptionsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OpenExceptionsUpdateCommand.NotifyCanExecuteChanged();
        DeleteSelectedExceptionsCommand.NotifyCanExecuteChanged();
    }

    private void OnSelectedSoftwareChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OpenSoftwareUpdateCommand.NotifyCanExecuteChanged();
        RemoveSelectedSoftwareCommand.NotifyCanExecuteChanged();
    }

    private void OnSelectedPortsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OpenPortsUpdateCommand.NotifyCanExecuteChanged();
        RemoveSelectedPortsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Updates a common block of columns (Type and/or Exception) across the multi-select.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasExceptionSelection))]
    private void OpenExceptionsUpdate()
    {
        // OfType keeps only ExceptionEntry items. ToList takes a snapshot that the apply callback
        // captures, so the dialog edits the rows selected when it opened, not the selection at the
        // time it is applied.
        List<ExceptionEntry> rows = SelectedExceptions.OfType<ExceptionEntry>().ToList();
        // CanExecute only checks the raw count, so a selection with no ExceptionEntry items still
        // reaches this guard.
        if (rows.Count == 0) return;

        // Arguments are title, subtitle, fields, apply callback and close callback. The apply
        // callback writes each field it is handed to every captured row; ListBulkUpdateViewModel
        // decides which fields those are.
        ListBulkUpdate = new ListBulkUpdateViewModel(
            "Update Exceptions",
            $"{rows.Count} selected",
            new[]
            {
                new BulkFieldViewModel("type", "Type", BulkFieldKind.Combo, ExceptionTypeDisplayOptions),
                new BulkFieldViewModel("comment", "Exception", BulkFieldKind.Text),
            },
            fields =>
            {
                foreach (ExceptionEntry row in rows)
                {
                    foreach (BulkFieldViewModel field in fields)
                    {
                        switch (field.Key)
                        {
                            case "type":
                                // Reverses the display mapping used by OpenExceptionEditor, e.g.
                                // "False Positive" is stored as "falsepositive". Any other text,
                                // including "Not Defined", is stored unchanged as "Not Defined".
                                row.Type = field.TextValue switch
                                {
                                    "Documented" => "documented",
                                    "False Positive" => "falsepositive",
                                    "Misleading" => "misleading",
                                    _ => "Not Defined",
                                };
                                break;
                            case "comment":
                                row.Comment = field.TextValue;
                                break;
                        }
                    }
                }

                // One status message covers the whole batch rather than one per row.
                AfterStructuralChange($"Updated {Plural(rows.Count, "exception", "exceptions")}.");
            },
            () => ListBulkUpdate = null);
    }

    [RelayCommand(CanExecute = nameof(HasExceptionSelection))]
    private async Task DeleteSelectedExceptionsAsync()
    {
        // Repeats the HasDocument part of CanExecute, because Document is dereferenced after the
        // await below.
        if (Document is null) return;

        List<ExceptionEntry> rows = SelectedExceptions.OfType<ExceptionEntry>().ToList();
        if (rows.Count == 0) return;

        // Declining the dialog returns before anything is removed.
        if (!await _dialogs.ConfirmAsync(
                "Delete Exceptions",
                $"Delete {Plural(rows.Count, "exception", "exceptions")}? This cannot be undone.",
                "Delete", "Cancel"))
            return;

        // Iterates the snapshot rather than SelectedExceptions, so removals that change the
        // selection cannot disturb the loop.
        foreach (ExceptionEntry row in rows)
            Document.Exceptions.Remove(row);

        SelectedExceptions.Clear();
        // The open exception editor is closed unconditionally, since it may be showing one of the
        // deleted entries.
        ExceptionEditorItem = null;
        AfterStructuralChange($"Deleted {Plural(rows.Count, "exception", "exceptions")}.");
    }

    [RelayCommand(CanExecute = nameof(HasSoftwareSelection))]
    private void OpenSoftwareUpdate()
    {
        // Rows here are SoftwareItemViewModel wrappers, and the apply callback sets properties on
        // these wrappers.
        List<SoftwareItemViewModel> rows = SelectedSoftware.OfType<SoftwareItemViewModel>().ToList();
        if (rows.Count == 0) return;

        ListBulkUpdate = new ListBulkUpdateViewModel(
            "Update Software",
            $"{rows.Count} selected",
            new[]
            {
                new BulkFieldViewModel("onList", "On Software List", BulkFieldKind.Bool),
                new BulkFieldViewModel("type", "Software Type", BulkFieldKind.Combo, SoftwareTypeOptions),
                new BulkFieldViewModel("vendor", "Software Vendor", BulkFieldKind.Combo, SoftwareVendorOptions),
                new BulkFieldViewModel("approval", "Approval Status", BulkFieldKind.Combo, ApprovalStatusOptions),
                new BulkFieldViewModel("eol", "End of Life", BulkFieldKind.Date),
                new BulkFieldViewModel("critical", "Critical?", BulkFieldKind.Bool),
                new BulkFieldViewModel("location", "Location", BulkFieldKind.Combo, SoftwareLocationOptions),
                new BulkFieldViewModel("purpose", "Purpose", BulkFieldKind.Text),
            },
            fields =>
            {
                foreach (SoftwareItemViewModel row in rows)
                {
                    foreach (BulkFieldViewModel field in fields)
                    {
                        switch (field.Key)
                        {
                            case "onList": row.OnSoftwareList = field.BoolValue; break;
                            case "type": row.SoftwareType = field.TextValue; break;
                            case "vendor": row.SoftwareVendor = field.TextValue; break;
                            case "approval": row.ApprovalStatus = field.TextValue; break;
                            case "eol": row.EndOfLifeDate = field.DateValue; break;
                            case "critical": row.Critical = field.BoolValue; break;
                            case "location": row.Location = field.TextValue; break;
                            case "purpose": row.Purpose = field.TextValue; break;
                        }
                    }
                }

                AfterStructuralChange($"Updated {Plural(rows.Count, "software entry", "software entries")}.");
            },
            () => ListBulkUpdate = null);
    }

    [RelayCommand(CanExecute = nameof(HasSoftwareSelection))]
    private async Task RemoveSelectedSoftwareAsync()
    {
        if (Document is null) return;

        List<SoftwareItemViewModel> rows = SelectedSoftware.OfType<SoftwareItemViewModel>().ToList();
        if (rows.Count == 0) return;

        // Same confirm-then-remove pattern as the exceptions delete. The prompt points to the
        // drawer's Mark Removed as the alternative that keeps history.
        if (!await _dialogs.ConfirmAsync(
                "Remove Software",
                $"Remove {Plural(rows.Count, "software entry", "software entries")} from the list? This deletes them outright — use the drawer's Mark Removed to keep the history instead.",
                "Remove", "Cancel"))
            return;

        // Removes the wrapped Entry from the document list, not the wrapper itself.
        foreach (SoftwareItemViewModel row in rows)
            Document.SoftwareList.Remove(row.Entry);

        SelectedSoftware.Clear();
        // Closes the software drawer in case it was editing a removed entry.
        SoftwareEditor = null;
        AfterStructuralChange($"Removed {Plural(rows.Count, "software entry", "software entries")}.");
    }

    // ── Ports & Protocols bulk actions ──────────────────────────

    [RelayCommand(CanExecute = nameof(HasPortsSelection))]
    private void OpenPortsUpdate()
    {
        List<PortItemViewModel> rows = SelectedPorts.OfType<PortItemViewModel>().ToList();
        if (rows.Count == 0) return;

        ListBulkUpdate = new ListBulkUpdateViewModel(
            "Update Ports",
            $"{rows.Count} selected",
            new[]
            {
                new BulkFieldViewModel("application", "Application", BulkFieldKind.Text),
                new BulkFieldViewModel("protocol", "Protocol", BulkFieldKind.Combo, new[] { "TCP", "UDP" }),
                new BulkFieldViewModel("service", "Service", BulkFieldKind.Text),
                new BulkFieldViewModel("ports", "Ports", BulkFieldKind.Text),
                new BulkFieldViewModel("comments", "Comments", BulkFieldKind.Text),
            },
            fields =>
            {
                foreach (PortItemViewModel row in rows)
                {
                    foreach (BulkFieldViewModel field in fields)
                    {
                        switch (field.Key)
                        {
                            case "application": row.Application = field.TextValue; break;
                            case "protocol": row.Protocol = field.TextValue; break;
                            case "service": row.Service = field.TextValue; break;
                            case "ports": row.Ports = field.TextValue; break;
                            case "comments": row.Comments = field.TextValue; break;
                        }
                    }
                }

                AfterStructuralChange($"Updated {Plural(rows.Count, "port entry", "port entries")}.");
            },
            () => ListBulkUpdate = null);
    }

    /// <summary>
    /// Mirrors RemoveSelectedSoftwareAsync for the ports list: snapshot, confirm, remove each
    /// Entry, clear the selection and PortEditor, then report.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasPortsSelection))]
    private async Task RemoveSelectedPortsAsync()
    {
        if (Document is null) return;

        List<PortItemViewModel> rows = SelectedPorts.OfType<PortItemViewModel>().ToList();
        if (rows.Count == 0) return;

        if (!await _dialogs.ConfirmAsync(
                "Remove Ports",
                $"Remove {Plural(rows.Count, "port entry", "port entries")} from the list? This deletes them outright — use the drawer's Mark Removed to keep the history instead.",
                "Remove", "Cancel"))
            return;

        foreach (PortItemViewModel row in rows)
            Document.PortsList.Remove(row.Entry);

        SelectedPorts.Clear();
        PortEditor = null;
        AfterStructuralChange($"Removed {Plural(rows.Count, "port entry", "port entries")}.");
    }

    [ObservableProperty]
    public partial TestplanStigRow? TestplanDrawerItem { get; set; }

    /// <summary>
    /// Turns the comma-separated host string into one host per line, trimming entries and dropping
    /// empty ones. For example, "a, b,,c" becomes three lines: a, b, c.
    /// </summary>
    public string TestplanDrawerHosts => TestplanDrawerItem is null
        ? string.Empty
        : string.Join(Environment.NewLine, TestplanDrawerItem.Hosts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    [RelayCommand]
    private void OpenTestplanDrawer(TestplanStigRow row) => TestplanDrawerItem = row;

    [RelayCommand]
    private void CloseTestplanDrawer() => TestplanDrawerItem = null;

    [RelayCommand]
    private async Task CopyTestplanDrawerAsync()
    {
        TestplanStigRow? row = TestplanDrawerItem;
        if (row is null) return;

        // The host count comes from row.HostCount, not from the number of split entries, so the
        // two can differ if the source string has blank entries.
        string text = new System.Text.StringBuilder()
            .AppendLine($"STIG ID: {row.StigId}")
            .AppendLine($"Title: {row.Title}")
            .AppendLine($"Version: {row.Version}")
            .AppendLine($"Release: {row.Release}")
            .AppendLine($"Hosts ({row.HostCount}):")
            .AppendLine(TestplanDrawerHosts)
            .ToString();

        // A clipboard failure is shown in StatusMessage instead of propagating out of the command.
        try
        {
            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(text);
            StatusMessage = "Copied test battery details.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Copy failed: {ex.Message}";
        }
    }

    // ── Option lists for the software drawer / bulk dialog ──────

    public IReadOnlyList<string> SoftwareTypeOptions =>
        SoftwareOptions(e => e.SoftwareType, SoftwareTypeSeeds);

    /// <summary>
    /// Each option property rebuilds its list on every read, so it reflects the document's current
    /// software entries.
    /// </summary>
    public IReadOnlyList<string> ApprovalStatusOptions =>
        SoftwareOptions(e => e.ApprovalStatus, ApprovalStatusSeeds);

    public IReadOnlyList<string> SoftwareVendorOptions =>
        SoftwareOptions(e => e.SoftwareVendor, []);

    public IReadOnlyList<string> SoftwareLocationOptions =>
        SoftwareOptions(e => e.Location, []);

    /// <summary>
    /// Seeds come first, then each entry's selected value. Values are trimmed, blanks are dropped,
    /// and duplicates are removed case-insensitively, keeping the first occurrence, so a seed's
    /// casing wins. The result is sorted case-insensitively. For example, seeds ["Approved"] plus
    /// document values " approved", "Pending" and "" give ["Approved", "Pending"].
    /// </summary>
    private IReadOnlyList<string> SoftwareOptions(
        Func<SoftwareListEntry, string> selector,
        string[] seeds)
    {
        IEnumerable<string> values = seeds;
        if (Document is not null)
            values = values.Concat(Document.SoftwareList.Select(e => selector(e) ?? string.Empty));

        return values
            .Select(v => v.Trim())
            .Where(v => v.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    // ── Add Exception dialog ─────────────────────────────────────

    [ObservableProperty]
    public partial bool IsAddExceptionOpen { get; set; }

    [ObservableProperty]
    public partial string? ExceptionPickerSearch { get; set; }

    /// <summary>
    /// Replaced wholesale by ApplyExceptionPickerFilter; it is never modified in place.
    /// </summary>
    [ObservableProperty]
    public partial List<ExceptionCandidateRow> ExceptionCandidates { get; set; }

    [ObservableProperty]
    public partial string? NewExceptionIds { get; set; }

    [ObservableProperty]
    public partial string? NewExceptionTypeDisplay { get; set; }

    [ObservableProperty]
    public partial string? NewExceptionComment { get; set; }

    /// <summary>
    /// True when a catalog delegate is configured, whether or not it returns any findings.
    /// </summary>
    public bool HasFindingCatalog => _options.FindingCatalog is not null;

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void OpenAddException()
    {
        // Every open starts from a blank picker: no selection, no search, no ids or comment, and
        // the type preset to "Documented".
        ExceptionPickerSelected.Clear();
        ExceptionPickerSearch = "";
        NewExceptionIds = "";
        NewExceptionComment = "";
        NewExceptionTypeDisplay = "Documented";

        try
        {
            // A missing catalog yields an empty list, and any exception thrown by the catalog is
            // swallowed into an empty list too, so the dialog still opens.
            _allExceptionCandidates = (_options.FindingCatalog?.Invoke() ?? [])
                .Select(f => new ExceptionCandidateRow(f.Id, f.Name, f.Severity))
                .ToList();
        }
        catch
        {
            _allExceptionCandidates = [];
        }

        ApplyExceptionPickerFilter();
        IsAddExceptionOpen = true;
    }

    private void ApplyExceptionPickerFilter()
    {
        string term = ExceptionPickerSearch?.Trim() ?? "";
        // An empty or whitespace-only term shows the full candidate list itself. Otherwise a
        // candidate is kept when its Id or Name contains the term, ignoring case; for example,
        // "ssh" keeps a candidate named "SSH Settings".
        ExceptionCandidates = term.Length == 0
            ? _allExceptionCandidates
            : _allExceptionCandidates
                .Where(c => c.Id.Contains(term, StringComparison.OrdinalIgnoreCase)
                         || c.Name.Contains(term, StringComparison.OrdinalIgnoreCase))
                .ToList();
    }

    /// <summary>
    /// Generated change hook for ExceptionPickerSearch, so the list is refiltered on every edit of
    /// the search text.
    /// </summary>
    partial void OnExceptionPickerSearchChanged(string? value) => ApplyExceptionPickerFilter();

    /// <summary>
    /// Only hides the dialog. Its fields keep their values until OpenAddException resets them.
    /// </summary>
    [RelayCommand]
    private void CloseAddException() => IsAddExceptionOpen = false;
}
