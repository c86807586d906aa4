/*
 * Gives outside callers ways to replace the software and ports lists and to change the scan
 * history. It also runs the exception add and delete commands and the software and port editor
 * selection. The list replacements and the exception commands end in AfterStructuralChange. A
 * scan-history update calls MarkChanged without the document-changed notification and raises
 * ScanHistoryChanged instead. Each public method returns false and does nothing when no document
 * is open.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.Baseline.Models;

namespace VelriLio.Maui.Baseline.ViewModels;

public partial class BaselineEditorViewModel
{
    /// <summary>
    /// Replaces the document's software list and marks the document changed.
    /// </summary>
    public bool StoreSoftwareList(IEnumerable<Models.SoftwareListEntry> entries)
    {
        if (Document == null) return false;
        BaselineOperations.ReplaceSoftwareList(Document, entries);
        // The count is read after the replacement, so it reflects what the document now holds.
        AfterStructuralChange($"Stored software list ({Document.SoftwareList.Count} entries).");
        return true;
    }

    /// <summary>
    /// Raised only by UpdateScanHistory, after the change and the version bump.
    /// </summary>
    public event EventHandler? ScanHistoryChanged;

    /// <summary>
    /// Applies <paramref name="change"/> to the document's scan history, creating it when missing.
    /// Raises the schema version to 4 if it is lower, marks the document changed without
    /// rebuilding rows and raises <see cref="ScanHistoryChanged"/>.
    /// </summary>
    public bool UpdateScanHistory(Action<Models.ScanHistory> change)
    {
        if (Document == null) return false;
        Document.ScanHistory ??= new Models.ScanHistory();
        change(Document.ScanHistory);
        // The version only goes up; a document already at 5 keeps 5.
        if (Document.SchemaVersion < 4)
            Document.SchemaVersion = 4;
        MarkChanged(raiseDocumentChanged: false);
        ScanHistoryChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>Ports-list counterpart of <see cref="StoreSoftwareList"/>.</summary>
    public bool StorePortsList(IEnumerable<PortsListEntry> entries)
    {
        if (Document == null) return false;
        BaselineOperations.ReplacePortsList(Document, entries);
        AfterStructuralChange($"Stored ports list ({Document.PortsList.Count} entries).");
        return true;
    }

    [RelayCommand]
    private void OpenSoftwareEditor(SoftwareItemViewModel item) => SoftwareEditor = item;

    [RelayCommand]
    private void CloseSoftwareEditor() => SoftwareEditor = null;

    [RelayCommand]
    private void OpenPortEditor(PortItemViewModel item) => PortEditor = item;

    [RelayCommand]
    private void ClosePortEditor() => PortEditor = null;

    // ---- exception popups ---------

    [RelayCommand]
    private void ConfirmAddException()
    {
        if (Document == null) return;

        // Ids come from the picked candidate rows and from the typed box split on commas,
        // semicolons, line breaks and spaces. After trimming, empty ids are dropped and duplicates
        // are removed without regard to case; for example, picked "123" plus typed "123, 456;"
        // gives 123 and 456.
        var ids = ExceptionPickerSelected.OfType<ExceptionCandidateRow>().Select(c => c.Id)
            .Concat((NewExceptionIds ?? "").Split(new[] { ',', ';', '\n', '\r', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            .Select(id => id.Trim())
            .Where(id => id.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (ids.Count == 0)
        {
            StatusMessage = "Select at least one finding (or type a plugin id) to except.";
            return;
        }

        // Display labels map to stored lowercase codes; any other label, including null, stores
        // "Not Defined".
        string storedType = NewExceptionTypeDisplay switch
        {
            "Documented" => "documented",
            "False Positive" => "falsepositive",
            "Misleading" => "misleading",
            _ => "Not Defined"
        };
        int added = 0, updated = 0;
        foreach (var id in ids)
        {
            // An existing entry with the same trimmed id, compared without regard to case, gets
            // its type and comment overwritten instead of being added twice.
            var existing = Document.Exceptions.FirstOrDefault(e =>
                string.Equals(e.Id?.Trim(), id, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                existing.Type = storedType;
                // A null comment is stored as an empty string on both updated and new entries.
                existing.Comment = NewExceptionComment ?? "";
                updated++;
            }
            else
            {
                Document.Exceptions.Add(new ExceptionEntry
                {
                    Id = id,
                    Type = storedType,
                    Comment = NewExceptionComment ?? ""
                });
                added++;
            }
        }

        // The popup closes only on this path; the empty-id case above leaves it open and shows a
        // hint.
        IsAddExceptionOpen = false;
        AfterStructuralChange($"Exceptions: {added} added, {updated} updated.");
    }

    [RelayCommand]
    private async Task DeleteExceptionAsync()
    {
        // The pattern binds the selected exception to entry and returns when none is selected.
        if (Document == null || ExceptionEditorItem is not { } entry) return;
        if (!await _dialogs.ConfirmAsync("Delete exception?", $"Remove the exception for {entry.Id}? This cannot be undone.", "Delete", "Cancel"))
            return;
        // Removal happens only after confirmation; cancelling leaves both the list and the editor
        // as they were.
        Document.Exceptions.Remove(entry);
        CloseExceptionEditor();
        // entry.Id can still be read after the removal, so the status names the deleted id.
        AfterStructuralChange($"Deleted exception {entry.Id}.");
    }

    [ObservableProperty]
    public partial ScanReviewViewModel ScanReviewPopup { get; set; }
}
