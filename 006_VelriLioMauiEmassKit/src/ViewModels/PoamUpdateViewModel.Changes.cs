using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

public partial class PoamUpdateViewModel : ObservableObject
{
    void OnItemChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // another field's value may just have changed, so put the derived ones
        // back into line first. _recomputingRisk stops this recursing (a
        // refreshed value raises its own change), and saving or signalling now
        // would record a value that is about to change again.
        if (!_recomputingRisk
            && sender is PoamUpdateItem riskItem
            && e.PropertyName is nameof(PoamUpdateItem.Severity) or nameof(PoamUpdateItem.RelevanceOfThreat) or nameof(PoamUpdateItem.Impact)
                or nameof(PoamUpdateItem.RawSeverity))
        {
            // Set before the rules run, so the property changes they raise come back through this
            // method and skip this block. The flag is cleared in finally so a failing rule cannot
            // leave risk recalculation switched off.
            _recomputingRisk = true;
            try
            {
                // A change to the raw severity goes through PoamRiskRules. A change to any of the
                // other three fields goes through ApplyRiskChain.
                if (e.PropertyName == nameof(PoamUpdateItem.RawSeverity))
                    PoamRiskRules.Apply(riskItem);
                else PoamUpdateBuilder.ApplyRiskChain(riskItem);
            }
            finally { _recomputingRisk = false; }
        }

        // A verdict is edited by the user, so recomputing here would stamp a
        // predicted category over a deliberate answer.
        if (PoamUpdateItem.IsVerdict(e.PropertyName)) return;
        // Every problem, category and guidance line is derived from the item.
        // Refreshing the whole list for a change to one of them does nothing, and
        // because RefreshIssueState writes HasIssues back onto the item it fires
        // OnItemChanged again and calls itself. Nothing here changes what is wrong.
        if (e.PropertyName is nameof(PoamUpdateItem.IssueSummary) or nameof(PoamUpdateItem.IssueDetail)
            or nameof(PoamUpdateItem.HasIssues) or nameof(PoamUpdateItem.ChangeSummary)
            or nameof(PoamUpdateItem.ChangedFields))
            return;

        // Fixing a batch of findings updates each one, and a refresh per finding
        // redraws the whole list while the corrector is still looping. Changes
        // raise one event apiece, so a hundred fixes is a hundred refreshes.
        if (_batchDepth > 0) return;

        // The diff is rebuilt only when the edited item is the one on screen. Edits to other items
        // still refresh the issue state, the save and the recheck.
        if (sender == SelectedItem) RefreshSelectedChanges();
        RefreshIssueState();
        SaveSoon();
        RecheckSoon();
    }

    void OnEditableChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Changes to editable state follow the same rule as item changes. During a batch,
        // BatchEditAsync does the refresh at its end.
        if (_batchDepth > 0) return;
        RefreshSelectedChanges();
        RefreshIssueState();
        SaveSoon();
        RecheckSoon();
    }

    /// <summary>
    /// Runs an edit that touches many findings, and updates the screen once for
    /// the whole batch instead of once per change.
    ///
    /// <para>Depth rather than a flag, because a batch can run inside another
    /// one. Only the outermost batch refreshes anything.</para>
    /// </summary>
    async Task BatchEditAsync(System.Action edit)
    {
        _batchDepth++;
        try { edit(); }
        finally
        {
            // The depth is restored even when the edit throws. Otherwise OnItemChanged and
            // OnEditableChanged would ignore every later change.
            _batchDepth--;
        }

        // An inner batch returns here without refreshing. The outermost batch does one full
        // refresh after the whole nested edit.
        if (_batchDepth > 0) return;

        RefreshSelectedChanges();
        RefreshSelectedMilestones();
        RefreshIssueState();

        // The pick-list problems list and "Fix problems" both read the
        // corrector's scanners, and nothing else recalculates them when a
        // batch edit changes the corpus.
        await RefreshCorrectionsAsync();

        SaveSoon();
    }

    /// <summary>
    /// Recalculates the corrections a moment after the last edit rather than
    /// on every keystroke - a generation counter throws away a stale pass.
    /// </summary>
    void RecheckSoon()
    {
        // This works like SaveSoon's generation. Only the last edit in a 700 ms window
        // recalculates, and a pass that wakes up during a batch steps aside because BatchEditAsync
        // refreshes once at its end.
        var generation = ++_recheckGeneration;
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(700);
            if (generation != _recheckGeneration || _batchDepth > 0) return;
            try { await RefreshCorrectionsAsync(); }
            catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"[PoamUpdateViewModel] correction refresh failed: {ex}"); }
        });
    }

    /// <summary>
    /// Queues a save a moment after the last edit, instead of writing the file
    /// on every keystroke. Each new edit supersedes the pending save.
    /// </summary>
    void SaveSoon()
    {
        // An autosave is only queued while a register is loaded and autosave is not suppressed.
        // Edits made before loading, or while suppressed, are dropped and never written later.
        if (_suppressAutoSave || !_update.IsLoaded) return;

        // Each call bumps the generation. A pending save whose captured number no longer matches
        // was superseded and quits without writing, so a burst of edits ends in one save.
        var generation = ++_saveGeneration;
        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(_saveDebounce);
                // The register can be unloaded during the delay, so the loaded check is repeated
                // here and not trusted from before the wait.
                if (generation != _saveGeneration || !_update.IsLoaded) return;
                await _update.SaveAsync();
                CommunityToolkit.Maui.Alerts.Toast.Make("Opened POA&M saved.", CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[PoamUpdateViewModel] auto-save failed: {ex}");
            }
        });
    }

    /// <summary>
    /// How far the selected item differs from the loaded POA&amp;M.
    /// </summary>
    public string SelectedChangesSummary => SelectedItem is null
        ? string.Empty
        : SelectedItem.Baseline is null
            ? "New item — every value below is new."
            : SelectedChangeCount switch
            {
                0 => "Nothing on this item differs from the loaded POA&M.",
                1 => "1 field differs from the loaded POA&M.",
                _ => $"{SelectedChangeCount} fields differ from the loaded POA&M.",
            };

    public bool SelectedIsExisting => SelectedItem is not null && SelectedItem.Action != PoamUpdateAction.Add;

    // Drives the "Fix problems" button so it only lights up when there is a
    // problem to fix.
    public bool HasSelectedProblems => SelectedProblemCount > 0;

    // The command itself only runs with rows ticked, so the button has to
    // follow the ticks - otherwise it lights up on "Mark what's missing" and
    // on warnings that have no correction behind them.
    public bool CanFixSelectedProblems => SelectedProblems.Any(p => p.CanApply);

    public string SelectedProblemsSummary => SelectedProblemCount switch
    {
        0 => "Nothing flagged on this item.",
        1 => "1 problem. Tick what you want applied, or fix it by hand on the other tabs.",
        _ => $"{SelectedProblemCount} problems. Tick what you want applied, "
           + "or fix them by hand on the other tabs.",
    };

    void RefreshSelectedProblems()
    {
        SelectedProblems.Clear();
        var item = SelectedItem;

        if (item is not null)
        {
            // Missing required fields are recalculated for this one item, while the normalising
            // proposals are taken from the last corrections pass. Those may lag an edit until
            // RecheckSoon or a batch has refreshed Proposals.
            foreach (var correction in PoamCorrections.MissingFields([item], Defaults))
                SelectedProblems.Add(new CorrectionProposal(correction, Describe(correction.Kind)));

            // everything with a default worth applying, even when the field was
            // not empty. Good values are left alone by PoamCorrections.Apply, so
            // silence here said the item was complete when it was not.
            foreach (var normalise in Proposals.Where(p => ReferenceEquals(p.Correction.Item, item)
                && p.Correction.Kind != CorrectionKind.MissingRequiredField))
                SelectedProblems.Add(normalise);
        }

        SelectedProblemCount = SelectedProblems.Count;
        // CanFixSelectedProblems is computed, not stored, so the button state has to be raised by
        // hand whenever the list is rebuilt.
        OnPropertyChanged(nameof(CanFixSelectedProblems));

        var selected = SelectedItem;
        var issues = selected is null
            ? new List<PoamUpdateIssue>()
            : PoamUpdateValidation.Validate(selected).Where(i => i.Kind != PoamIssueKind.Advisory).ToList();

        // Each field shows its own messages. The milestone entries keep their
        // prefix, so they are gathered for the milestone tab as well.
        SelectedFieldMessages = issues.Count > 0
            ? new FieldMessages(issues.Select(i => (i.Field, i.Message)))
            : FieldMessages.Empty;
        // Only fields whose name starts with "Milestone " (case-sensitive, with the space) reach
        // the milestone tab.
        SelectedMilestoneMessages = string.Join(Environment.NewLine, issues
            .Where(i => i.Field.StartsWith("Milestone ", StringComparison.Ordinal)).Select(i => i.Message));
    }

    /// <summary>Applies the ticked rows in the problems list</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    async System.Threading.Tasks.Task ApplySelectedProblemsAsync()
    {
        // Only rows that are both ticked and able to apply are used. An empty choice returns
        // before anything is saved or refreshed.
        var chosen = SelectedProblems.Where(p => p.IsSelected && p.CanApply).ToList();
        if (chosen.Count == 0) return;

        foreach (var proposal in chosen)
            PoamCorrections.Apply(proposal.Correction);

        SaveSoon();
        RefreshIssueState();
        // Applying a proposal changes what the scanners find, so the corrections are rebuilt
        // before the problems list is read back from them.
        await RefreshCorrectionsAsync();
        RefreshSelectedProblems();
    }

    void RefreshSelectedChanges()
    {
        SelectedChanges.Clear();

        var item = SelectedItem;
        if (item is null)
        {
            SelectedChangeCount = 0;
            OnPropertyChanged(nameof(SelectedChangesSummary));
            return;
        }

        foreach (var change in PoamUpdateDiff.Compare(item)) SelectedChanges.Add(change);

        SelectedChangeCount = SelectedChanges.Count;
        OnPropertyChanged(nameof(SelectedChangesSummary));
    }

    /// <summary>
    /// The whole update against what the register holds now, so the analyst can
    /// see what the upload will change before writing the file.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand(CanExecute = nameof(IsLoaded))]
    async System.Threading.Tasks.Task OpenChangeReviewAsync()
    {
        if (!EnsureDocumentLoaded()) return;

        AllChanges.Clear();
        foreach (var change in PoamUpdateDiff.CompareAll(Items)) AllChanges.Add(change);

        // The header counts items that have at least one change, while AllChanges counts single
        // field changes. For example, 5 field changes spread over 2 items reads "5 change(s)
        // across 2 item(s)".
        var changedCount = Items.Count(PoamUpdateDiff.HasChanges);
        ChangeReviewSummary = AllChanges.Count == 0
            ? "This update changes nothing on the loaded POA&M."
            : $"{AllChanges.Count} change(s) across {changedCount} item(s). "
            + "The eMASS export sends whole rows, so this is the record of what the upload actually does.";
        IsChangeReviewOpen = true;
        if (AllChanges.Count == 0) await Task.CompletedTask;
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    void CloseChangeReview() => IsChangeReviewOpen = false;

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    async System.Threading.Tasks.Task ExportChangesAsync()
    {
        // This checks the list built by the last change review, not the items as they are now, so
        // it relies on OpenChangeReviewAsync having just filled it.
        if (AllChanges.Count == 0)
        {
            await KitAlerts.ShowAsync("Nothing to export", "This update changes nothing on the loaded POA&M.");
            return;
        }

        IsBusy = true;
        try
        {
            using var stream = await PoamChangeLogWriter.WriteAsync(Items);
            await _dialogs.SaveFileAsync("POAM_Update_Changes.xlsx", stream);
        }
        catch (Exception ex) { await KitAlerts.ShowAsync("Export failed", ex.Message); }
        finally { IsBusy = false; }
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand(CanExecute = nameof(IsLoaded))]
    async System.Threading.Tasks.Task ExportAsync()
    {
        if (Items.Count == 0)
        {
            await KitAlerts.ShowAsync("Nothing to export", "Add items to the update first.");
            return;
        }

        // eMASS rejects rows with a blank required field or a value it cannot
        // read. Saying so here beats finding out from the import report afterwards.
        var unrated = Items.Where(i => PoamUpdateValidation.Validate(i)
            .Any(issue => issue.Kind != PoamIssueKind.Advisory)).ToList();

        // A warning only. Choosing "Export anyway" goes on with the rows eMASS will reject, and
        // the other choice opens the corrections instead of exporting.
        if (unrated.Count > 0)
        {
            var noun = unrated.Count == 1 ? "1 item has a blank required field or a value eMASS cannot read"
                : $"{unrated.Count} items have blank required fields or values eMASS cannot read";
            if (!await KitAlerts.ConfirmAsync("eMASS will reject some rows",
                $"{noun}, so the import will reject {(unrated.Count == 1 ? "it" : "them")}. "
                + "Fix problems lists each one with its fix.",
                "Export anyway", "Fix problems first"))
            {
                await OpenCorrectionsAsync();
                return;
            }
        }

        string? savedTo = null;
        IsBusy = true;
        try
        {
            // The edits are written to the opened register before the export, so the file on disk
            // matches what is being uploaded.
            await _update.SaveAsync();

            var items = PoamUpdateBuilder.ToPoamItems(Items);

            var template = ResolveExportTemplate();

            // The banner rides along so the eMASS export keeps the same tracking
            // line the All-items view uses.
            var banner = new PoamExcelWriter.BannerInfo(
                "***** CONTROLLED UNCLASSIFIED INFORMATION *****",
                DateTime.Now.ToString("M/d/yyyy"),
                null,
                null,
                _options.SystemName,
                null,
                null,
                null,
                null,
                null,
                null,
                null);

            using var stream = await PoamExcelWriter.WriteAsync(items, template, banner);
            savedTo = await _dialogs.SaveFileAsync("POAM_Update_eMASS_Import.xlsx", stream);
        }
        catch (Exception ex) { await KitAlerts.ShowAsync("Export failed", ex.Message); }
        finally
        {
            IsBusy = false;
        }

        // Null means the save dialog was cancelled or the export failed, so no status or follow-up
        // prompt is shown.
        if (savedTo is null) return;

        var summary = ExportSummary();
        StatusMessage = $"Exported {summary} to {Path.GetFileName(savedTo)}.";

        if (!await KitAlerts.ConfirmAsync("Exported for eMASS",
            $"Wrote {summary} to:\n{savedTo}\n\nUpload this file in eMASS (POA&M import).",
            "Open the file", "Done"))
            return;

        try { await Launcher.Default.OpenAsync(new OpenFileRequest("eMASS import", new ReadOnlyFile(savedTo))); }
        catch (Exception ex) { await KitAlerts.ShowAsync("Could not open the file", ex.Message); }
    }

    string ExportSummary()
    {
        var added = Items.Count(i => i.Action is PoamUpdateAction.Add);
        var updated = Items.Count(i => i.Action is PoamUpdateAction.Update);
        var closed = Items.Count(i => i.Action is PoamUpdateAction.Close);

        var parts = new List<string>();
        if (added > 0) parts.Add($"{added} new");
        if (updated > 0) parts.Add(updated == 1 ? "1 update" : $"{updated} updates");
        if (closed > 0) parts.Add(closed == 1 ? "1 close" : $"{closed} closes");

        // The summary leaves out empty groups. For example, 3 items, with 1 added and 2 updated,
        // read "3 items (1 new, 2 updates)".
        return $"{(Items.Count == 1 ? "1 item" : $"{Items.Count} items")} ({string.Join(", ", parts)})";
    }

}
