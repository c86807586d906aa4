using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using System.Text.Json;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// ViewModel for the POA&M update: load the eMASS POA&M workbook and the STIG checklist, see what to add,
/// then build or resume a POA&M update.
/// </summary>
public partial class PoamUpdateViewModel : ObservableObject
{
    private void ApplyPoamPickerFilter()
    {
        if (_suppressPoamFilter)
        {
            return;
        }
        // Only the create picker can narrow to fixed items, and only when at least one fixed
        // candidate exists; otherwise the Ongoing filter decides, so an empty fixed set never
        // hides every item.
        bool fixedOnly = !IsUpdatePicker && OnlyFixedPoamItems && _fixedPoamCandidates.Count > 0;
        // The fixed list is matched by membership in _fixedPoamCandidates, so an item counts as
        // fixed only if that same instance is in the fixed set. When neither switch applies the
        // full list is used as is.
        System.Collections.Generic.List<PoamItem> eligible = fixedOnly ? _allPoamCandidates.Where(_fixedPoamCandidates.Contains).ToList()
                                                            : OnlyOngoingPoamItems
                                                                ? _allPoamCandidates.Where(i => string.Equals(i.PoamStatus?.Trim(), "Ongoing", System.StringComparison.OrdinalIgnoreCase)).ToList()
                                                                : _allPoamCandidates;
        // The shown list is rebuilt in place rather than replaced, so bindings to PoamCandidates
        // keep working.
        PoamCandidates.Clear();
        foreach (PoamItem item in eligible)
        {
            PoamCandidates.Add(item);
        }

        // A selection made under the old filter may point at items now hidden, so it is dropped on
        // every refresh.
        PoamSelection.Clear();

        // Example: 12 candidates with 9 eligible gives 3 hidden, and the summary reads "9 Ongoing
        // item(s). 3 other item(s) hidden".
        int hidden = _allPoamCandidates.Count - eligible.Count;
        PoamPickerSummary = fixedOnly
            ? $"{eligible.Count} Ongoing item(s) the scans show as fixed: every matching result is closed, or a scan-sourced item no longer appears in the scans. {hidden} other item(s) hidden - turn the switch off to see them."
            : hidden > 0
                ? $"{eligible.Count} Ongoing item(s). {hidden} other item(s) hidden - untick to include them."
                : $"{eligible.Count} item(s).";
        // Only the update picker warns about reopening; the create picker counts zero here.
        int notOngoing = IsUpdatePicker ? eligible.Count(i => !string.Equals(i.PoamStatus?.Trim(), "Ongoing", System.StringComparison.OrdinalIgnoreCase)) : 0;
        // Updating an item that is not Ongoing reopens it: say so where the choice is made.
        if (notOngoing > 0)
        {
            PoamPickerSummary += $" {notOngoing} of them are not Ongoing: updating one reopens it (status set to Ongoing).";
        }
    }
    public bool ProjectIsError => ProjectLevel == ProjectCheckLevel.Error;
    public bool ProjectIsWarning => ProjectLevel == ProjectCheckLevel.Warning;

    private void ScheduleProjectCheck()
    {
        // Cancelling the previous source marks its pending check as stale; its delay still runs
        // but it then skips the refresh.
        _projectCheckCts?.Cancel();
        // Each call gets its own source, and the closure keeps that one, so replacing
        // _projectCheckCts later does not change which token this check reads.
        CancellationTokenSource cts = new();
        _projectCheckCts = cts;
        // On the UI thread, and only once the requests have settled: a later request cancels this one.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () => { await System.Threading.Tasks.Task.Delay(400); if (!cts.IsCancellationRequested) { await RefreshProjectCheckAsync(); } });
    }

    /// <summary>
    /// Re-evaluates whether the update really belongs to the POA&M loaded in the app, and auto-links it
    /// when that cannot be wrong.
    /// </summary>
    public async System.Threading.Tasks.Task RefreshProjectCheckAsync()
    {
        PoamUpdateDocument document = _update.Document;
        // With no document there is nothing to check: the panel is reset to an empty, Ok state
        // with linking disabled.
        if (document is null)
        {
            ProjectLines.Clear();
            ProjectSummary = string.Empty;
            ProjectLevel = ProjectCheckLevel.Ok;
            CanLinkProject = false;
            return;
        }

        LoadedPoamInfo poam = LoadedPoam();
        System.Collections.Generic.IReadOnlyCollection<string> scanHosts = await LoadedScanHostsAsync();
        // Items is copied so the check works on a fixed list even if the collection changes during
        // the awaits below.
        System.Collections.Generic.List<PoamUpdateItem> updateItems = [.. Items];

        // Auto-linking runs before the evaluation, so the lines shown below already reflect the
        // adopted link.
        if (PoamUpdateProjectCheck.CanAutoLink(document.Project, updateItems, poam))
        {
            // Nothing contradicts the loaded POA&M: adopt it instead of asking the user to link it.
            document.Project = PoamUpdateProjectCheck.StampFrom(poam, System.DateTime.UtcNow);
            SaveSoon();
        }

        // The scan hosts feed only the evaluation, not the auto-link decision.
        ProjectCheckResult result = PoamUpdateProjectCheck.Evaluate(document.Project, updateItems, poam, scanHosts);
        ProjectLines.Clear();
        foreach (ProjectCheckLine line in result.Lines)
        {
            ProjectLines.Add(line);
        }
        ProjectLevel = result.Level;
        CanLinkProject = result.CanLink;

        string system = document.Project?.SystemName;
        ProjectSummary = string.Join("  ·  ", [
            "System: " + (string.IsNullOrWhiteSpace(system) ? "not linked yet" : system),
            "POA&M: " + (poam?.FileName ?? "none loaded"),
            "Scans: " + (scanHosts.Count == 0 ? "none loaded" : $"{scanHosts.Count} hosts")]);
    }

    /// <summary>Points the update at the loaded POA&M (the recovery action on a project-mismatch error).</summary>
    [RelayCommand]
    private async System.Threading.Tasks.Task LinkProjectAsync()
    {
        PoamUpdateDocument document = _update.Document;
        // Without a loaded POA&M there is nothing to link to, so the command does nothing.
        if (document is null || LoadedPoam() is not { } poam)
        {
            return;
        }

        string recorded = document.Project?.SystemName;
        // The system names are compared trimmed and case-insensitive, so "Alpha " and "alpha" are
        // the same system and need no confirmation; a blank recorded name links without asking.
        bool differentSystem = !string.IsNullOrWhiteSpace(recorded)
            && !string.Equals(recorded.Trim(), poam.SystemName?.Trim(), System.StringComparison.OrdinalIgnoreCase);
        if (differentSystem && !await KitAlerts.ConfirmAsync(
                "Link to the loaded POA&M?",
                $"This update is linked to \"{recorded}\". Link it to \"{poam.SystemName}\" instead? "
                + "Only do this if the system was renamed in eMASS or the update was linked by mistake.",
                "Link",
                "Cancel"))
        {
            return;
        }

        document.Project = PoamUpdateProjectCheck.StampFrom(poam, System.DateTime.UtcNow);
        SaveSoon();
        // The check is rerun right away rather than through the debounce, so the error clears as
        // soon as the link is made.
        await RefreshProjectCheckAsync();
    }

    /// <summary>The POA&M currently loaded in the app, as the project check sees it (null when none).</summary>
    private LoadedPoamInfo LoadedPoam()
    {
        if (!_poam.HasData)
        {
            return null;
        }
        // Both the Id and the PoamItemId of each item go into one case-insensitive set, so an
        // update item matching either one is recognised.
        HashSet<string> ids = new(System.StringComparer.OrdinalIgnoreCase);
        foreach (PoamItem i in _poam.Items)
        {
            if (!string.IsNullOrWhiteSpace(i.Id))
            {
                ids.Add(i.Id.Trim());
            }
            if (!string.IsNullOrWhiteSpace(i.PoamItemId))
            {
                ids.Add(i.PoamItemId.Trim());
            }
        }
        // Only the file name is passed on, not the full path; it is null when no path is known.
        return new LoadedPoamInfo(_poam.SystemName, _poam.ItRegistration,
            string.IsNullOrEmpty(_poam.LoadedFilePath) ? null : System.IO.Path.GetFileName(_poam.LoadedFilePath),
            ids);
    }

    /// <summary>Hostnames and IPs the loaded scans cover (empty when no checklist is loaded).</summary>
    private async System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyCollection<string>> LoadedScanHostsAsync()
    {
        // Hostnames and IPs share one case-insensitive set, so the same host listed twice adds one
        // entry.
        HashSet<string> hosts = new(System.StringComparer.OrdinalIgnoreCase);
        try
        {
            System.Collections.Generic.IEnumerable<ChecklistRuleRow> rows = _checklist.IsAvailable
                ? await _checklist.GetRowsAsync()
                : [];
            foreach (ChecklistRuleRow r in rows)
            {
                Add(r.Hostname);
                Add(r.HostIp);
            }
            // ScannedHosts() may return null; it is treated as no hosts.
            foreach (ScannedHost h in ScannedHosts() ?? [])
            {
                Add(h.Name);
            }
            void Add(string v) { if (!string.IsNullOrWhiteSpace(v)) { hosts.Add(v.Trim()); } }
        }
        // The project check is only help: a checklist that cannot be read adds no hosts rather than failing.
        catch { }
        return hosts;
    }

    public async System.Threading.Tasks.Task InitializeAsync()
    {
        // Only the first call loads; later page appearances keep the current state.
        if (_initialized)
        {
            return;
        }
        _initialized = true;

        RefreshRecentFiles();
        string lastPath = _settings.PoamUpdatePath;
        // The last file is reopened only if nothing is loaded yet and the file still exists;
        // otherwise the current state is shown as it is.
        if (!_update.IsLoaded && !string.IsNullOrEmpty(lastPath) && System.IO.File.Exists(lastPath))
        {
            await LoadFileAsync(lastPath);
        }
        else
        {
            OnDocumentChanged();
        }
    }

    private void OnDocumentChanged()
    {
        IsLoaded = _update.IsLoaded;
        ScheduleProjectCheck();
        // Loading the document's defaults and rebuilding the choices sets values that would
        // otherwise look like user edits and trigger an auto-save.
        _suppressAutoSave = true;
        try
        {
            PoamUpdateDocument document = _update.Document;
            if (document is not null)
            {
                Defaults = document.Defaults;
            }
            // The snapshot is taken after the document's defaults are adopted, so an unchanged
            // document never counts as edited.
            _savedDefaults = SnapshotDefaults();

            RebuildCvdChoices();
            foreach (PoamUpdateItem item in Items)
            {
                WireItem(item);
            }
        }
        finally
        {
            // Reset in finally so a failure while wiring items cannot leave auto-save switched
            // off.
            _suppressAutoSave = false;
        }

        _ = RefreshCorrectionsAsync();
    }

    private void SetSelectedRecentSuppressed(string path)
    {
        // The flag keeps setting the selection here from being taken as the user picking a recent
        // file, which would load it again.
        _suppressRecentSelection = true;
        SelectedRecentFile = path;
        _suppressRecentSelection = false;
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task BrowseAsync()
    {
        string path = await _dialogs.PickJsonFileAsync("Open POA&M update");
        if (path is null)
        {
            return;
        }

        await LoadFileAsync(path);
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task NewAsync()
    {
        using System.IO.MemoryStream empty = new();
        string path = await _dialogs.SaveFileAsync("POAM_Update.json", empty);
        if (path is null)
        {
            return;
        }
        await _update.CreateNewAsync(path, _settings.LoadPoamUpdateDefaults());
        RememberFile(path);
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task LoadFileAsync(string path)
    {
        IsBusy = true;
        try
        {
            await _update.LoadAsync(path);
            RememberFile(path);
        }
        catch (System.Exception ex)
        {
            // A path that cannot be loaded would be retried on every start: forget it and say so.
            _settings.PoamUpdatePath = string.Empty;
            _settings.RemovePoamUpdateRecentFile(path);
            RefreshRecentFiles();
            SetSelectedRecentSuppressed(null);
            await Services.KitAlerts.ShowAsync("Error loading POA&M update", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void RememberFile(string path)
    {
        _settings.PoamUpdatePath = path;
        _settings.AddPoamUpdateRecentFile(path);
        RefreshRecentFiles();
        SetSelectedRecentSuppressed(path);
    }

    [RelayCommand]
    private void CloseDocument()
    {
        _update.Close();
        _settings.PoamUpdatePath = string.Empty;
        SetSelectedRecentSuppressed(null);
        SelectedItem = null;
        StatusMessage = "";
    }

    private void RefreshRecentFiles()
    {
        _suppressRecentSelection = true;
        try
        {
            // Removal runs backwards so removing an entry does not shift the indexes still to be
            // visited.
            System.Collections.Generic.List<string> persisted = [.. _settings.PoamUpdateRecentFiles];
            // Removed entries leave the list and the rest are moved into place rather than re-added,
            // so the list keeps its entries instead of being rebuilt on every refresh.
            for (int i = RecentFiles.Count - 1; i >= 0; i--)
            {
                if (!persisted.Contains(RecentFiles[i], System.StringComparer.OrdinalIgnoreCase))
                {
                    RecentFiles.RemoveAt(i);
                }
            }
            for (int wanted = 0; wanted < persisted.Count; wanted++)
            {
                int existing = -1;
                for (int i = 0; i < RecentFiles.Count; i++)
                {
                    if (string.Equals(RecentFiles[i], persisted[wanted], System.StringComparison.OrdinalIgnoreCase))
                    {
                        existing = i;
                        break;
                    }
                }
                if (existing < 0)
                {
                    // Min keeps the insert index within the list while earlier positions are still
                    // being filled.
                    RecentFiles.Insert(System.Math.Min(wanted, RecentFiles.Count), persisted[wanted]);
                }
                else if (existing != wanted)
                {
                    RecentFiles.Move(existing, wanted);
                }
            }
        }
        finally
        {
            _suppressRecentSelection = false;
        }
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task ApplyDefaultsAsync()
    {
        // The ticked field choices become the stored list, so Defaults always matches the
        // checkboxes before saving.
        Defaults.CvdFields =
            [.. CvdFieldChoices.Where(c => c.IsSelected).Select(c => c.Key)];

        _settings.SavePoamUpdateDefaults(Defaults);
        // The snapshot follows the save, so DefaultsEdited sees no difference until the next real
        // change.
        _savedDefaults = SnapshotDefaults();
        // The defaults are app settings and are always saved; an open document gets the file rewrite too.
        if (_update.IsLoaded)
        {
            await _update.SaveAsync();
        }
        OnPropertyChanged(nameof(Defaults));
    }

    /// <summary>
    /// One of the defaults changed. Saves a moment after the last change, and only when the defaults
    /// differ from what was last saved.
    /// </summary>
    public void DefaultsEdited()
    {
        if (_suppressAutoSave)
        {
            return;
        }

        // Each edit bumps the generation; only the delayed save whose generation is still current
        // goes ahead, so a burst of edits saves once, 300 ms after the last.
        int generation = ++_defaultsGeneration;
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
        {
            await System.Threading.Tasks.Task.Delay(300);
            if (generation != _defaultsGeneration)
            {
                return; // a newer edit owns the save
            }
            // Comparing JSON snapshots means an edit that restores the saved values writes
            // nothing.
            if (SnapshotDefaults() == _savedDefaults)
            {
                return; // nothing changed since the last save
            }
            try
            {
                await ApplyDefaultsAsync();
            }
            catch (System.Exception)
            {
                // The next edit retries; a UI event loop must not see the exception.
            }
        });
    }

    /// <summary>The defaults as JSON, so they are compared by content.</summary>
    private string SnapshotDefaults()
    {
        // Serialising gives a string that can be compared by content with the last saved one.
        return System.Text.Json.JsonSerializer.Serialize(Defaults);
    }

    /// <summary>Rebuilds the field choices and the security-check field from the loaded checklist.</summary>
    private void RebuildCvdChoices()
    {
        CvdFieldChoices.Clear();
        foreach (VelriLio.Maui.EmassKit.Abstractions.VulnerabilityField field in _checklist.VulnerabilityFields)
        {
            CvdFieldChoices.Add(
                new CvdFieldChoice(field.Key, field.DisplayName,
                    System.Linq.Enumerable.Contains(
                        Defaults.CvdFields, field.Key, System.StringComparer.OrdinalIgnoreCase),
                    // Ticking one saves the defaults right away.
                    choice => _ = ApplyDefaultsAsync()));
        }

        System.Collections.Generic.IReadOnlyList<VelriLio.Maui.EmassKit.Abstractions.VulnerabilityField> securityFields = _checklist.SecurityCheckFields;
        // When the stored security-check field is not one the checklist offers, the first offered
        // field is taken; with no offered fields the stored value stays.
        if (securityFields.Count > 0 && !System.Linq.Enumerable.Any(securityFields, f =>
            f.Key.Equals(Defaults.SecurityChecksField, System.StringComparison.OrdinalIgnoreCase)))
        {
            Defaults.SecurityChecksField = securityFields[0].Key;
        }
        OnPropertyChanged(nameof(SecurityCheckChoices));
        OnPropertyChanged(nameof(HasSecurityCheckChoice));
        OnPropertyChanged(nameof(HasSingleSecurityCheckField));
        OnPropertyChanged(nameof(SecurityCheckFieldName));
        OnPropertyChanged(nameof(SecurityChecksFieldIndex));
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task PickDefaultAsync(string target)
    {
        // Values already on the loaded POA&M, offered as a pick list for the given defaults field.
        if (!_poam.HasData)
        {
            await Services.KitAlerts.ShowAsync("No POA&M loaded", "Load an eMASS POA&M first to pick from its existing values.");
            return;
        }

        // Any target not listed, including "ThreatDescription", reads the threat description.
        System.Func<PoamItem, string> pick = target switch
        {
            "OfficeOrg" => i => i.OfficeOrg,
            "ResourcesRequired" => i => i.ResourcesRequired,
            "Comments" => i => i.EmassComments,
            "PredisposingConditions" => i => i.PredisposingConditions,
            "ControlsAps" => i => PoamControlFormat.KeepOnly(i.ControlsAps),
            _ => i => i.ThreatDescription,
        };
        // Values are trimmed, made unique ignoring case and sorted, so "Ops" and "ops " appear
        // once.
        var values = _poam.Items
            .Select(pick)
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v.Trim())
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .OrderBy(v => v, System.StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (values.Count == 0)
        {
            await Services.KitAlerts.ShowAsync("No existing values", "The loaded POA&M has no values for this field.");
            return;
        }

        // The target is stored so the select command knows where the chosen value goes.
        _valuePickerTarget = target;
        ValuePickerTitle = "Existing values — " + target;
        ShowValuePicker(values);
    }

    /// <summary>
    /// Values for the currently selected item's column: the same pick-from-the-loaded-POA&M flow the
    /// defaults use, but the selected item takes the value instead of the defaults.
    /// </summary>
    [RelayCommand]
    private async System.Threading.Tasks.Task PickForItemAsync(string field)
    {
        if (SelectedItem is null)
        {
            return;
        }
        if (!_poam.HasData)
        {
            await Services.KitAlerts.ShowAsync("No POA&M loaded", "Load an eMASS POA&M first to pick from its existing values.");
            return;
        }
        if (!ItemPickFields.TryGetValue(field, out var accessors))
        {
            return;
        }

        var values = _poam.Items
            .Select(accessors.Read)
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v.Trim())
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .OrderBy(v => v, System.StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (values.Count == 0)
        {
            await Services.KitAlerts.ShowAsync("No existing values", "The loaded POA&M has no values for " + field + ".");
            return;
        }

        // The prefix marks the target as a single-item field, apart from the defaults field names.
        _valuePickerTarget = ItemTargetPrefix + field;
        ValuePickerTitle = "Existing values — " + field;
        ShowValuePicker(values);
    }

    /// <summary>Opens the picker overlay over the given values (shared by the defaults and single-item pickers).</summary>
    private void ShowValuePicker(System.Collections.Generic.List<string> values)
    {
        _allValuePickerValues = values;
        // The search box resets per open, and clearing the old text repopulates from the full set.
        if (ValuePickerFilter.Length > 0)
        {
            ValuePickerFilter = string.Empty;
        }
        else
        {
            ApplyValuePickerFilter();
        }
        IsValuePickerOpen = true;
    }

    // Rebuilds the shown values from the full set, keeping those that contain the search text.
    private void ApplyValuePickerFilter()
    {
        string needle = ValuePickerFilter.Trim();
        ValuePickerValues.Clear();
        foreach (string v in _allValuePickerValues)
        {
            // An empty search shows every value.
            if (needle.Length == 0 || v.Contains(needle, System.StringComparison.OrdinalIgnoreCase))
            {
                ValuePickerValues.Add(v);
            }
        }
    }

    // The value-picker commands act on _valuePickerTarget; Toolkit's attribute generator exposes them
    // as ValuePickerSelectCommand and ValuePickerCancelCommand.
    [RelayCommand]
    private async System.Threading.Tasks.Task ValuePickerSelectAsync(string value)
    {
        if (_valuePickerTarget?.StartsWith(ItemTargetPrefix, System.StringComparison.Ordinal) == true)
        {
            // Per-item override: the selected item takes the value; no defaults save.
            string field = _valuePickerTarget[ItemTargetPrefix.Length..];
            // If the selection was cleared while the picker was open, the value is dropped and the
            // picker still closes.
            if (SelectedItem is { } item && ItemPickFields.TryGetValue(field, out var accessors))
            {
                accessors.Write(item, value);
                RefreshIssueState();
                SaveSoon();
            }

            IsValuePickerOpen = false;
            return;
        }

        // A target without a case here changes no field, but the defaults are still saved.
        switch (_valuePickerTarget)
        {
            case "ControlsAps":
                Defaults.ControlsAps = value;
                break;
            case "OfficeOrg":
                Defaults.OfficeOrg = value;
                break;
            case "ResourcesRequired":
                Defaults.ResourcesRequired = value;
                break;
            case "Comments":
                Defaults.Comments = value;
                break;
            case "PredisposingConditions":
                Defaults.PredisposingConditions = value;
                break;
            case "ThreatDescription":
                Defaults.ThreatDescription = value;
                break;
        }

        IsValuePickerOpen = false;
        OnPropertyChanged(nameof(Defaults));
        await ApplyDefaultsAsync();
    }

    [RelayCommand]
    private void ValuePickerCancel()
    {
        IsValuePickerOpen = false;
    }

    /// <summary>Fill blanks / replace existing values across every item with the defaults.</summary>
    [RelayCommand(CanExecute = nameof(IsLoaded))]
    private async System.Threading.Tasks.Task OpenFillBlanksAsync()
    {
        if (!EnsureDocumentLoaded())
        {
            return;
        }

        System.Collections.Generic.IReadOnlyList<DefaultFillTarget> targets = PoamDefaultsFill.Preview(Items, Defaults);
        // Preview offers only fields with a non-blank default that some item lacks or differs
        // from, so an empty result means nothing to fill.
        if (targets.Count == 0)
        {
            await Services.KitAlerts.ShowAsync("Nothing to fill",
                "Every item already matches the defaults. Fields whose default is blank are not offered - set the default first.");
            return;
        }

        FillChoices.Clear();
        foreach (DefaultFillTarget target in targets)
        {
            FillChoices.Add(new DefaultFillChoice(target, UpdateFillSummary));
        }

        UpdateFillSummary();
        IsFillBlanksOpen = true;
    }

    private void UpdateFillSummary()
    {
        // Only ticked actions count: blanks for Fill blanks, differing values for Overwrite.
        // Example: 4 blanks and 2 differing, both ticked, reads "4 blank values will be filled and
        // 2 existing values replaced."
        int blanks = FillChoices.Where(c => c.FillBlanks).Sum(c => c.BlankCount);
        int different = FillChoices.Where(c => c.ReplaceExisting).Sum(c => c.DifferentCount);
        FillBlanksSummary = (blanks, different) switch
        {
            (0, 0) => "Nothing ticked. Tick Fill blanks, Overwrite, or both on a row.",
            (> 0, 0) => $"{blanks} blank {(blanks == 1 ? "value" : "values")} will be filled.",
            (0, > 0) => $"{different} existing {(different == 1 ? "value" : "values")} will be replaced.",
            _ => $"{blanks} blank {(blanks == 1 ? "value" : "values")} will be filled and {different} existing {(different == 1 ? "value" : "values")} replaced."
        };
    }

    [RelayCommand]
    private void CancelFillBlanks()
    {
        IsFillBlanksOpen = false;
    }
}
