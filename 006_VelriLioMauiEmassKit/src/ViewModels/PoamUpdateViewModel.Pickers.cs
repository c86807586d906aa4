/*
 * Editor commands for a POA&M update: apply defaults to items, draft text fields through an AI
 * service, add items from open checklist findings or from the loaded POA&M, remove items and
 * manage milestones. The pickers keep candidate lists (_allFindingCandidates, _allPoamCandidates,
 * _fixedPoamCandidates) that an Open command fills before the filter and confirm steps read them,
 * so Open must run first. Confirm commands build each item with PoamUpdateBuilder, add it to
 * _update and then save once. Milestone edits go through MilestonesChanged, which refreshes the
 * cards, change state and issue state, then schedules a save and a recheck.
 */
using System.Threading;
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;
using CommunityToolkit.Mvvm.Input;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// Backs the POA&amp;M update editor.
/// </summary>
public partial class PoamUpdateViewModel
{
    #region Apply defaults to items

    [RelayCommand]
    private async Task ApplyFillBlanksAsync()
    {
        // Fill keys and replace keys are collected separately, so one choice may appear in both
        // lists.
        var keys = FillChoices.Where(c => c.FillBlanks).Select(c => c.Key).ToList();
        var replaceKeys = FillChoices.Where(c => c.ReplaceExisting).Select(c => c.Key).ToList();
        // The popup closes before the early return, so an empty choice just dismisses it with no
        // alert.
        IsFillBlanksOpen = false;
        if (keys.Count == 0 && replaceKeys.Count == 0)
        {
            return;
        }

        // Initialised because it is assigned only inside the lambda and read after the await.
        var result = new DefaultFillResult(0, 0);
        IsBusy = true;
        try
        {
            await BatchEditAsync(() =>
            {
                // The flag covers exactly the Apply call and is cleared in finally, so an
                // exception from Apply cannot leave it set.
                _recomputingRisk = true;
                try
                {
                    result = PoamDefaultsFill.Apply(Items, Defaults, keys, replaceKeys);
                }
                finally
                {
                    _recomputingRisk = false;
                }
            });
        }
        finally
        {
            // If the batch throws, IsBusy is still cleared but the exception propagates and no
            // summary alert is shown.
            IsBusy = false;
        }

        // Example: Filled 3 and Replaced 1 give "filled 3 blank values and replaced 1 existing
        // value", which becomes "Filled 3 blank values and replaced 1 existing value from the
        // defaults."
        var parts = new List<string>();
        if (result.Filled > 0)
        {
            parts.Add($"filled {result.Filled} blank {(result.Filled == 1 ? "value" : "values")}");
        }

        if (result.Replaced > 0)
        {
            parts.Add($"replaced {result.Replaced} existing {(result.Replaced == 1 ? "value" : "values")}");
        }

        string message;
        if (parts.Count != 0)
        {
            var joined = string.Join(" and ", parts);
            // Indexing joined[0] is safe here because parts holds at least one non-empty phrase.
            message = char.ToUpperInvariant(joined[0]) + joined.Substring(1) + " from the defaults.";
        }
        else
        {
            message = "Nothing changed: the selected fields already match the defaults.";
        }

        await KitAlerts.ShowAsync("Defaults applied", message);
    }

    #endregion

    #region AI drafting

    public bool IsAiReady => _ai.IsReady;

    /// <summary>
    /// Inverse of IsAiFilling, for bindings that need the opposite sense.
    /// </summary>
    public bool IsAiNotFilling => !IsAiFilling;

    [RelayCommand]
    private Task FillImpactDescriptionAsync()
    {
        // FillAsync reads SelectedItem again in the same synchronous call, so both see the same
        // item; when it is null FillAsync alerts and returns before write runs, so the
        // null-forgiving write is not reached.
        var item = SelectedItem;
        return FillAsync("ImpactDescription", "Impact Description", text => item!.ImpactDescription = text);
    }

    [RelayCommand]
    private Task FillMilestoneDescriptionAsync(PoamUpdateMilestone? milestone)
    {
        // A null milestone does nothing and raises no alert.
        if (milestone is not null)
        {
            // The prompt is still generated from the selected item, so this also requires an item
            // to be selected.
            return FillAsync("MilestoneDescription", "milestone description", text => milestone.Description = text);
        }

        return Task.CompletedTask;
    }

    private async Task FillAsync(string fieldKey, string label, Action<string> write)
    {
        // Re-entry guard: a request made while another is drafting is ignored without notice.
        if (IsAiFilling)
        {
            return;
        }

        // The item is captured before the await, so a change of selection during drafting still
        // hands the prompt the item that was selected when drafting began.
        var item = SelectedItem;
        if (item is null)
        {
            await KitAlerts.ShowAsync("AI fill", "Select an item first.");
            return;
        }

        try
        {
            IsAiFilling = true;
            AiProgressText = "Drafting " + label + "…";
            // Passing CancellationToken.None means a draft cannot be cancelled from here once
            // started.
            var text = await _ai.GenerateAsync(fieldKey, item, CancellationToken.None);
            // The write goes to the captured target even if the selection has changed during the
            // await.
            write(text);
            SaveSoon();
        }
        catch (Exception ex)
        {
            // InvalidOperationException messages are shown as they are; any other failure is
            // prefixed with "AI fill failed: ".
            await KitAlerts.ShowAsync("AI fill", ex is InvalidOperationException ? ex.Message : "AI fill failed: " + ex.Message);
        }
        finally
        {
            // Runs on success and on failure, after the error alert has been awaited, so the
            // progress state is always cleared.
            IsAiFilling = false;
            AiProgressText = string.Empty;
        }
    }

    #endregion

    #region Finding picker (new items)

    /// <summary>
    /// The count appears only when the aging rule applies; otherwise the button shows the plain
    /// label.
    /// </summary>
    public bool HasAddCandidates => AgingRuleApplies && AddCandidateCount > 0;

    public string AddButtonText =>
        HasAddCandidates ? $"Add from Open Findings ({AddCandidateCount})…" : "Add from Open Findings…";

    /// <summary>
    /// Synchronous despite its Task signature; recomputes the three counters that the buttons bind
    /// to from the given checklist rows.
    /// </summary>
    private Task RefreshAddCandidatesAsync(IReadOnlyList<ChecklistRuleRow> rows)
    {
        // With no rows or no update document open, every counter resets so no stale counts remain.
        if (rows.Count == 0 || !_update.IsLoaded)
        {
            AddCandidateCount = 0;
            AgingRuleApplies = false;
            CloseCandidateCount = 0;
            return Task.CompletedTask;
        }

        var candidates = PoamUpdateBuilder.FindAddCandidates(rows, Defaults, _checklist.VulnerabilityFields, _poam.Items, Items);
        // PoamRequired is a nullable aging decision. For candidates with true, false and null,
        // AgingRuleApplies is true and AddCandidateCount is 1, because only true counts.
        AgingRuleApplies = candidates.Any(c => c.PoamRequired.HasValue);
        AddCandidateCount = candidates.Count(c => c.PoamRequired.GetValueOrDefault());

        // Ordinal set of IDs already in this update; items without an ID are left out and cannot
        // exclude anything.
        var alreadyIn = Items.Where(i => !string.IsNullOrEmpty(i.PoamItemId))
                             .Select(i => i.PoamItemId!)
                             .ToHashSet(StringComparer.Ordinal);
        // Counts loaded POA&M items not yet in the update whose findings are judged fixed against
        // the rows; loaded items without an ID are always considered, and the count is 0 with no
        // POA&M data.
        CloseCandidateCount = _poam.HasData
            ? PoamCloseCandidates.Find(_poam.Items.Where(i => i.PoamItemId is null || !alreadyIn.Contains(i.PoamItemId)), rows).Count
            : 0;
        return Task.CompletedTask;
    }

    private IReadOnlyList<ScannedHost>? ScannedHosts()
    {
        try
        {
            // Returns null when no lookup delegate is set, and any exception from the delegate is
            // swallowed into null too.
            return _options.ScannedHostsLookup?.Invoke();
        }
        catch
        {
            return null;
        }
    }

    [RelayCommand(CanExecute = nameof(IsLoaded))]
    private async Task OpenAddFindingsAsync()
    {
        // EnsureDocumentLoaded shows its own alert, so this returns silently.
        if (!EnsureDocumentLoaded())
        {
            return;
        }

        if (!_checklist.IsAvailable)
        {
            await KitAlerts.ShowAsync("Checklist data not available",
                "New POA&M items come from open findings in this application's vulnerability data, which has not been provided.");
            return;
        }

        IsBusy = true;
        try
        {
            var rows = await _checklist.GetRowsAsync();
            // The same search as RefreshAddCandidatesAsync, but the list is kept because
            // ApplyFindingFilter and DescribeFindingPicker dereference it with !.
            _allFindingCandidates = PoamUpdateBuilder.FindAddCandidates(rows, Defaults, _checklist.VulnerabilityFields, _poam.Items, Items);
            AgingRuleApplies = _allFindingCandidates.Any(c => c.PoamRequired.HasValue);
            // The required-only filter starts on exactly when at least one candidate carries an
            // aging decision.
            ShowOnlyRequiredFindings = AgingRuleApplies;
            ApplyFindingFilter();
            IsFindingPickerOpen = true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ApplyFindingFilter()
    {
        // Depends on _allFindingCandidates having been set by OpenAddFindingsAsync.
        IReadOnlyList<PoamUpdateBuilder.OpenFinding> shown = ShowOnlyRequiredFindings
            ? _allFindingCandidates!.Where(c => c.PoamRequired.GetValueOrDefault()).ToList()
            : _allFindingCandidates!;

        FindingCandidates.Clear();
        foreach (var finding in shown)
        {
            FindingCandidates.Add(finding);
        }

        // The selection is cleared on every rebuild, so toggling the filter drops any findings
        // already ticked.
        FindingSelection.Clear();
        DescribeFindingPicker(shown.Count);
    }

    /// <summary>The required defaults that are blank, by their display label.</summary>
    private IReadOnlyList<string> BlankRequiredDefaults()
    {
        // Completion date, Office/Org, Resources and milestone date are always checked; the three
        // narrative fields only when PoamValidationRules requires them; milestone text only when
        // it is not taken from the fix.
        var defaults = Defaults;
        var blank = new List<string>();
        if (string.IsNullOrWhiteSpace(defaults.ScheduledCompletionDate))
        {
            blank.Add("Scheduled completion");
        }

        if (string.IsNullOrWhiteSpace(defaults.OfficeOrg))
        {
            blank.Add("Office/Org");
        }

        if (string.IsNullOrWhiteSpace(defaults.ResourcesRequired))
        {
            blank.Add("Resources");
        }

        if (PoamValidationRules.RequireComments && string.IsNullOrWhiteSpace(defaults.Comments))
        {
            blank.Add("Comments");
        }

        if (PoamValidationRules.RequirePredisposingConditions && string.IsNullOrWhiteSpace(defaults.PredisposingConditions))
        {
            blank.Add("Predisposing Conditions");
        }

        if (PoamValidationRules.RequireThreatDescription && string.IsNullOrWhiteSpace(defaults.ThreatDescription))
        {
            blank.Add("Threat Description");
        }

        if (string.IsNullOrWhiteSpace(defaults.MilestoneScheduledDate))
        {
            blank.Add("Milestone scheduled date");
        }

        if (!defaults.MilestoneDescriptionFromFix && string.IsNullOrWhiteSpace(defaults.MilestoneDescriptionText))
        {
            blank.Add("Milestone text");
        }

        return blank;
    }

    /// <summary>
    /// True whenever DescribeFindingPicker has listed at least one blank required default.
    /// </summary>
    public bool HasFindingPickerDefaultsWarning => FindingPickerDefaultsWarning.Length > 0;

    [RelayCommand]
    private void GoToDefaults()
    {
        // Closes the picker and expands the defaults section so the blank defaults can be set
        // before adding.
        IsFindingPickerOpen = false;
        IsDefaultsExpanded = true;
    }

    private void DescribeFindingPicker(int count)
    {
        var blank = BlankRequiredDefaults();
        FindingPickerDefaultsWarning = blank.Count == 0
            ? ""
            : "These defaults are blank, so every item added now arrives with them blank: " + string.Join(", ", blank)
              + ". Set them first, or fill them later with Apply Defaults to Items.";

        var hasPoam = _poam.HasData;
        var total = _allFindingCandidates!.Count;
        // Example: 10 candidates with 4 shown gives hidden 6, which is appended to the summary
        // only while the filter is on.
        var hidden = total - count;
        FindingPickerWarning = hasPoam
            ? ""
            : "No POA&M is loaded, so nothing was compared — every open finding is listed here. Load the POA&M first if you only want the ones it is missing.";

        var qualifier = ShowOnlyRequiredFindings ? " past the POA&M aging thresholds" : "";
        string summary;
        switch (count)
        {
            case 0:
                // Every candidate falls below the aging thresholds here. With total 5, hidden is
                // also 5, so the hidden-count suffix is appended as well.
                if (ShowOnlyRequiredFindings && total > 0)
                {
                    summary = $"No open finding is past the POA&M aging thresholds yet. {total} newer one(s) have no POA&M item — untick the filter to see them.";
                }
                else if (hasPoam)
                {
                    summary = "Every open finding already has a POA&M item, or is already in this update.";
                }
                else
                {
                    summary = "There are no open findings in the loaded scan data.";
                }

                break;
            case 1:
                // Count 1 gets a singular sentence; the qualifier is empty when the filter is off.
                summary = "1 open finding" + qualifier + " has no POA&M item. Adding it creates a new POA&M item.";
                break;
            default:
                summary = $"{count} open findings{qualifier} have no POA&M item. Adding them creates new POA&M items.";
                break;
        }

        FindingPickerSummary = summary + (hidden > 0 && ShowOnlyRequiredFindings ? $" ({hidden} newer finding(s) hidden.)" : "");
    }

    [RelayCommand(CanExecute = nameof(CanConfirmAddFindings))]
    private async Task ConfirmAddFindingsAsync()
    {
        // OfType keeps only OpenFinding entries; the picker closes first, so an empty selection
        // just dismisses it.
        var selected = FindingSelection.OfType<PoamUpdateBuilder.OpenFinding>().ToList();
        IsFindingPickerOpen = false;
        if (selected.Count == 0)
        {
            return;
        }

        IsBusy = true;
        try
        {
            foreach (var finding in selected)
            {
                // Each item takes the Defaults as they are now; blank defaults carry through
                // blank, as the picker warning says.
                _update.AddItem(PoamUpdateBuilder.BuildAdd(finding, Defaults, _checklist.VulnerabilityFields));
            }

            // One save after every item is added, not one save per item.
            await _update.SaveAsync();
        }
        finally
        {
            IsBusy = false;
        }

        // Reached only when the save succeeds; an exception skips the status message.
        StatusMessage = selected.Count == 1
            ? "Added 1 new item (Action: Add)."
            : $"Added {selected.Count} new items (Action: Add).";
    }

    [RelayCommand]
    private void CancelFindingPicker() => IsFindingPickerOpen = false;

    #endregion

    #region POA&M picker (existing items)

    /// <summary>Opens the picker over the loaded POA&amp;M's items, to revise them.</summary>
    [RelayCommand(CanExecute = nameof(IsLoaded))]
    private Task OpenUpdatePickerAsync() =>
        OpenPoamPickerAsync(PoamUpdateAction.Update, "Select POA&M items to update");

    /// <summary>
    /// Opens the picker to close (mark Completed) loaded items. Items whose finding no longer
    /// appears in the checklist are flagged as fixed. With no checklist there is nothing to judge a fix against.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsLoaded))]
    private Task OpenClosePickerAsync() =>
        OpenPoamPickerAsync(PoamUpdateAction.Close, "Select POA&M items to close (mark Completed)");

    /// <summary>
    /// Shared by the Update and Close pickers; action decides the confirm behaviour and whether
    /// fixed items are computed.
    /// </summary>
    private async Task OpenPoamPickerAsync(PoamUpdateAction action, string title)
    {
        if (!EnsureDocumentLoaded())
        {
            return;
        }

        if (!_poam.HasData)
        {
            await KitAlerts.ShowAsync("No POA&M loaded", "Load an eMASS POA&M first to pick existing items.");
            return;
        }

        // Candidates: every loaded item not already in this update (matched by POA&M item ID), in POA&M order.
        var alreadyIn = Items.Where(i => !string.IsNullOrEmpty(i.PoamItemId))
                             .Select(i => i.PoamItemId!)
                             .ToHashSet(StringComparer.Ordinal);
        // Stored for ConfirmPoamPickerAsync, and PoamPickerConfirmText is notified so bindings
        // re-read it after the action changes.
        _poamPickerAction = action;
        IsUpdatePicker = action == PoamUpdateAction.Update;
        OnPropertyChanged(nameof(PoamPickerConfirmText));

        PoamPickerTitle = title;
        // The pattern "is not { } id" is true for a null ID, so loaded items without an ID are
        // always offered.
        _allPoamCandidates = _poam.Items
            .Where(item => item.PoamItemId is not { } id || !alreadyIn.Contains(id))
            .ToList();

        // For a closure, work out which candidates read as Fixed — their finding no longer appears
        // in the checklist's open findings. With no checklist in scope there is nothing to judge by.
        _fixedPoamCandidates = new HashSet<PoamItem>();
        // Only a closure with checklist data fills the fixed set; otherwise it stays the empty set
        // created just above.
        if (action == PoamUpdateAction.Close && _checklist.IsAvailable)
        {
            IsBusy = true;
            try
            {
                var rows = await _checklist.GetRowsAsync();
                _fixedPoamCandidates = PoamCloseCandidates.Find(_allPoamCandidates, rows).ToHashSet();
            }
            finally
            {
                IsBusy = false;
            }
        }

        HasFixedPoamCandidates = _fixedPoamCandidates.Count > 0;

        // Both filter flags change while suppression is on, then ApplyPoamPickerFilter runs once
        // explicitly.
        _suppressPoamFilter = true;
        OnlyOngoingPoamItems = true;
        // The fixed-only filter starts on only when some item is fixed, so it never opens hiding
        // every candidate for lack of fixes.
        OnlyFixedPoamItems = HasFixedPoamCandidates;
        _suppressPoamFilter = false;

        ApplyPoamPickerFilter();
        IsPoamPickerOpen = true;
    }

    /// <summary>
    /// Adds the selected existing items to the update. Update mode builds each from the loaded
    /// item, the defaults and the checklist rows; Close mode marks each one Completed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConfirmPoamPicker))]
    private async Task ConfirmPoamPickerAsync()
    {
        var selected = PoamSelection.OfType<PoamItem>().ToList();
        IsPoamPickerOpen = false;
        if (selected.Count == 0)
        {
            return;
        }

        var closing = _poamPickerAction == PoamUpdateAction.Close;
        IsBusy = true;
        try
        {
            // Without checklist data BuildUpdate receives an empty row array; the rows are fetched
            // only after the picker has closed.
            var rows = _checklist.IsAvailable
                ? await _checklist.GetRowsAsync()
                : Array.Empty<Abstractions.ChecklistRuleRow>();
            foreach (var source in selected)
            {
                // Close builds from the source item alone; Update also uses the defaults, the rows
                // and the add-milestone setting.
                var item = closing
                    ? PoamUpdateBuilder.BuildClose(source)
                    : PoamUpdateBuilder.BuildUpdate(source, Defaults, rows, AddMilestoneOnUpdate);
                _update.AddItem(item);
            }

            await _update.SaveAsync();
        }
        finally
        {
            IsBusy = false;
        }

        // Example: 3 selected items in Close mode give "Added 3 existing items to close (Action:
        // Close)."
        var noun = selected.Count == 1 ? "1 existing item" : $"{selected.Count} existing items";
        StatusMessage = closing
            ? $"Added {noun} to close (Action: {PoamUpdateAction.Close})."
            : $"Added {noun} to update (Action: {PoamUpdateAction.Update}).";
    }

    [RelayCommand]
    private void CancelPoamPicker() => IsPoamPickerOpen = false;

    #endregion

    #region Items

    private bool EnsureDocumentLoaded()
    {
        if (_update.IsLoaded)
        {
            return true;
        }

        // The alert task is discarded so the check stays synchronous; callers return as soon as
        // this gives false.
        _ = KitAlerts.ShowAsync("No update open", "Create a new POA&M update file (New…) or open an existing one first.");
        return false;
    }

    public void PopulateDrawer(PoamUpdateItem item)
    {
        // New items are titled by their security checks; others show the item ID, two spaces, then
        // the action in brackets.
        DrawerTitle = item.Action == PoamUpdateAction.Add
            ? "New — " + item.SecurityChecks
            : item.PoamItemId + "  (" + item.ActionDisplay + ")";
    }

    [RelayCommand]
    private void RemoveItem(PoamUpdateItem item)
    {
        _update.RemoveItem(item);
        // Clears the selection so no detail view stays bound to an item that is no longer in the
        // update.
        if (SelectedItem == item)
        {
            SelectedItem = null;
        }
    }

    [RelayCommand]
    private async Task RemoveSelectedAsync()
    {
        var doomed = SelectedItems();
        if (doomed.Count == 0)
        {
            return;
        }

        // Counts Add items plus items with changes; of 3 removed items with one Add and one
        // changed, the message says "2 of them have edits".
        var edited = doomed.Count(i => i.Action == PoamUpdateAction.Add || PoamUpdateDiff.HasChanges(i));
        var what = doomed.Count == 1 ? "this item" : $"these {doomed.Count} items";
        var message = "Remove " + what + " from the update? Their edits and milestones in this update are lost; the eMASS POA&M itself is not changed.";
        if (edited > 0)
        {
            message += edited == 1 ? " 1 of them has edits of its own." : $" {edited} of them have edits of their own.";
        }

        // Nothing is removed unless the user confirms.
        if (!await KitAlerts.ConfirmAsync("Remove from update?", message, "Remove", "Cancel"))
        {
            return;
        }

        foreach (var item in doomed)
        {
            _update.RemoveItem(item);
        }

        var current = SelectedItem;
        // Clears the selection only when the selected item was among those removed.
        if (current is not null && doomed.Contains(current))
        {
            SelectedItem = null;
        }

        // Clears the row selection after removal.
        SelectedRows.Clear();
        StatusMessage = doomed.Count == 1
            ? "Removed 1 item from the update."
            : $"Removed {doomed.Count} items from the update.";
    }

    #endregion

    #region Milestones

    [RelayCommand]
    private void AddMilestone()
    {
        if (SelectedItem is null)
        {
            return;
        }

        // A new milestone is seeded from the milestone defaults and hooked to OnEditableChanged so
        // its edits are tracked; RemoveMilestoneAsync unhooks it.
        var milestone = new PoamUpdateMilestone
        {
            Description = Defaults.MilestoneDescriptionText,
            Status = Defaults.MilestoneStatus,
            ScheduledDate = Defaults.MilestoneScheduledDate,
        };
        milestone.PropertyChanged += OnEditableChanged;
        SelectedItem.Milestones.Add(milestone);
        MilestonesChanged();
    }

    [RelayCommand]
    private async Task RemoveMilestoneAsync(PoamUpdateMilestone? milestone)
    {
        if (SelectedItem is null || milestone is null)
        {
            return;
        }

        // A milestone that already has an ID gets a stronger warning, since dropping it here only
        // affects the import file.
        var message = !string.IsNullOrWhiteSpace(milestone.Id)
            ? "This milestone is already in eMASS (ID " + milestone.Id + "). Removing it here drops it from this update's import file; it may not remove it from eMASS. Remove it?"
            : "Remove this milestone from the item? What was written for it is lost.";
        if (!await KitAlerts.ConfirmAsync("Remove milestone?", message, "Remove", "Cancel"))
        {
            return;
        }

        // Unhooked before removal so the removed milestone no longer triggers editor updates.
        milestone.PropertyChanged -= OnEditableChanged;
        SelectedItem.Milestones.Remove(milestone);
        MilestonesChanged();
    }

    private void MilestonesChanged()
    {
        // Cards are refreshed before change and issue state are recomputed, then a save and a
        // recheck are scheduled.
        RefreshSelectedMilestones();
        RefreshSelectedChanges();
        RefreshIssueState();
        SaveSoon();
        RecheckSoon();
    }

    public bool HasSelectedMilestones => SelectedMilestones.Count > 0;

    /// <summary>
    /// False when nothing is selected, so the empty-milestones hint shows only for a selected item.
    /// </summary>
    public bool HasNoSelectedMilestones => SelectedItem is not null && SelectedMilestones.Count == 0;

    private void RefreshSelectedMilestones()
    {
        // A null selection is treated as an empty milestone list.
        var milestones = SelectedItem?.Milestones ?? new List<PoamUpdateMilestone>();
        // Raised before the early return because the selection may have changed even when both
        // milestone lists are the same, for example between two items with no milestones.
        OnPropertyChanged(nameof(HasNoSelectedMilestones));
        // SequenceEqual compares milestone references in order, so cards are rebuilt only when the
        // list really differs.
        if (SelectedMilestones.Select(c => c.Milestone).SequenceEqual(milestones))
        {
            return;
        }

        SelectedMilestones.Clear();
        for (var index = 0; index < milestones.Count; index++)
        {
            // Cards are numbered from 1 in list order.
            SelectedMilestones.Add(new MilestoneCard(index + 1, milestones[index]));
        }

        OnPropertyChanged(nameof(HasSelectedMilestones));
        OnPropertyChanged(nameof(HasNoSelectedMilestones));
    }

    private void WireItem(PoamUpdateItem item)
    {
        // Unsubscribing before subscribing makes the wiring idempotent: calling WireItem twice
        // still leaves one handler per event.
        item.PropertyChanged -= OnItemChanged;
        item.PropertyChanged += OnItemChanged;
        foreach (var milestone in item.Milestones)
        {
            milestone.PropertyChanged -= OnEditableChanged;
            milestone.PropertyChanged += OnEditableChanged;
        }
    }

    #endregion
}
