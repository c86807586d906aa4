/*
 * Drives the problem-fixing side of the POA&M update screen: it finds rows with validation issues
 * or scan flags, and it rebuilds the correction panel from a checklist scan. It also runs the
 * bulk-update panel and the pickers for defaults and the export template. RefreshCorrectionsAsync
 * evaluates the items, fills Corrections, CorrectionCandidates and the ordered Proposals, and
 * writes each row's flag text. Only then does it refresh flag state and validation text, because
 * RefreshValidationText reads that flag text. The "Fix incomplete" and "Fix flagged" commands
 * replace the selection and open the bulk panel, and edits are applied through BatchEditAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Abstractions;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>View model wrapping <see cref="PoamDataService"/>'s POA&M store for the UI.</summary>
public partial class PoamUpdateViewModel : ObservableObject
{
    /// <summary>The selected Update items, by value — never width-dependent.</summary>
    private IReadOnlyList<PoamUpdateItem> SelectedItems() =>
        SelectedRows.OfType<PoamUpdateItem>().ToList();

    /// <summary>Items with at least one issue, in list order.</summary>
    private IReadOnlyList<PoamUpdateItem> IncompleteItems() =>
        Items.Where(i => i.HasIssues).ToList();

    /// <summary>Whether any item has issues.</summary>
    public bool HasIssueRows => Items.Any(i => i.HasIssues);

    /// <summary>Caption for the fix command — pluralised in English.</summary>
    public string IssueActionText
    {
        get
        {
            // With one item the caption is singular; with zero it reads "Fix 0 incomplete".
            int count = IncompleteItems().Count;
            return count == 1 ? "Fix 1 incomplete" : $"Fix {count} incomplete";
        }
    }

    [RelayCommand]
    private void FixIncomplete()
    {
        // The list is built before the selection is touched, so the rows to select come from Items
        // and not from the old selection.
        IReadOnlyList<PoamUpdateItem> incomplete = IncompleteItems();
        if (incomplete.Count == 0)
        {
            return;
        }
        // Clearing first means rows selected earlier are not swept into the bulk edit along with
        // the incomplete ones.
        SelectedRows.Clear();
        foreach (PoamUpdateItem item in incomplete)
        {
            SelectedRows.Add(item);
        }

        // The selection is filled before the panel opens, so the bulk panel opens on exactly these
        // rows.
        OpenBulkUpdate();
    }

    /// <summary>
    /// HasIssueRows and IssueActionText are computed on each read, so the UI sees changes only when
    /// this raises their notifications after items change.
    /// </summary>
    public void RefreshIssueState()
    {
        OnPropertyChanged(nameof(HasIssueRows));
        OnPropertyChanged(nameof(IssueActionText));
        RefreshValidationText();
        RefreshSelectedProblems();
    }

    /// <summary>The rows the scan disagrees with — independent of whatever is currently selected.</summary>
    private IReadOnlyList<PoamUpdateItem> FlaggedItems() =>
        Items.Where(i => i.HasFlags).ToList();

    /// <summary>Whether there is anything the scan has queued up — what drives the Fix-flagged banner.</summary>
    public bool HasFlaggedRows => Items.Any(i => i.HasFlags);

    /// <summary>Caption for the fix command — pluralised in English.</summary>
    public string FlagActionText
    {
        get
        {
            int count = FlaggedItems().Count;
            return count == 1 ? "Fix 1 flagged" : $"Fix {count} flagged";
        }
    }

    [RelayCommand]
    private void FixFlagged()
    {
        // Same pattern as FixIncomplete, but it chooses rows by HasFlags (scan disagreements)
        // rather than HasIssues.
        IReadOnlyList<PoamUpdateItem> flagged = FlaggedItems();
        if (flagged.Count == 0)
        {
            return;
        }

        // Select them all, then open the bulk panel.
        SelectedRows.Clear();
        foreach (PoamUpdateItem item in flagged)
        {
            SelectedRows.Add(item);
        }

        OpenBulkUpdate();
    }

    /// <summary>
    /// The command is usable only when the host supplied a callback; the call below is a no-op
    /// otherwise.
    /// </summary>
    public bool CanOpenBusinessRules => _options.OpenBusinessRules is not null;

    [RelayCommand]
    private void OpenBusinessRules() => _options.OpenBusinessRules?.Invoke();

    /// <summary>
    /// Flag captions are computed, so they refresh only when this runs; RefreshCorrectionsAsync
    /// calls it after rewriting the row flags.
    /// </summary>
    public void RefreshFlagState()
    {
        OnPropertyChanged(nameof(HasFlaggedRows));
        OnPropertyChanged(nameof(FlagActionText));
    }

    /// <summary>Whether there is anything to review, drives the right pane.</summary>
    public bool HasProposals => Proposals.Count > 0;

    /// <summary>
    /// A proposal must be both ticked and applicable; a ticked proposal with CanApply false is
    /// skipped.
    /// </summary>
    private IReadOnlyList<CorrectionProposal> SelectedProposals() =>
        Proposals.Where(p => p.IsSelected && p.CanApply).ToList();

    [RelayCommand]
    private void SelectAllProposals()
    {
        foreach (CorrectionProposal p in Proposals)
        {
            // "Select all" ticks only proposals that can be applied and unticks the rest.
            p.IsSelected = p.CanApply;
        }
    }

    [RelayCommand]
    private void SelectNoProposals()
    {
        foreach (CorrectionProposal p in Proposals)
        {
            p.IsSelected = false;
        }
    }

    [RelayCommand]
    private async Task ApplyProposalsAsync()
    {
        // Nothing happens when nothing is chosen, so the summary text keeps its previous value.
        IReadOnlyList<CorrectionProposal> chosen = SelectedProposals();
        if (chosen.Count == 0)
        {
            return;
        }

        // Counts only corrections for which PoamCorrections.Apply returned true, so it can be
        // lower than chosen.Count.
        int applied = 0;
        await BatchEditAsync(() =>
        {
            foreach (CorrectionProposal proposal in chosen)
            {
                if (PoamCorrections.Apply(proposal.Correction))
                {
                    applied++;
                }
            }
        });

        // Read after the batch edit finishes; for example, 2 applied with 0 proposals left gives
        // "Applied 2 correction(s). Nothing left to fix."
        int remaining = Proposals.Count;
        CorrectionsSummary = remaining == 0
            ? $"Applied {applied} correction(s). Nothing left to fix."
            : $"Applied {applied} correction(s); {remaining} still flagged.";
    }

    public bool HasCorrections => CorrectionCount > 0;
    public bool HasCorrectionErrors => CorrectionErrorCount > 0;

    /// <summary>
    /// CorrectionCount holds the number of distinct rows needing correction, not corrections, so
    /// three problems on one row show "Fix 1 problem(s)…".
    /// </summary>
    public string CorrectionsButtonText =>
        CorrectionCount > 0 ? $"Fix {CorrectionCount} problem(s)…" : "Fix problems…";

    /// <summary>Re-scans the workbooks and repopulates the panel.</summary>
    public async Task RefreshCorrectionsAsync()
    {
        // Without the checklist, the evaluation still runs on the items alone, against an empty
        // rule list.
        IReadOnlyList<ChecklistRuleRow> rows =
            _checklist.IsAvailable ? await _checklist.GetRowsAsync() : Array.Empty<ChecklistRuleRow>();

        // Fixable problems and missing required fields are one list, not two.
        List<PoamCorrection> found = PoamCorrections.Evaluate(Items, rows, DateTime.Today, useMilestoneMissing: true, scannedHosts: ScannedHosts())
            .Concat(PoamCorrections.MissingFields(Items, Defaults))
            .ToList();
        // The add candidates are refreshed from the same rows, so both views reflect one scan.
        await RefreshAddCandidatesAsync(rows);
        Corrections.Clear();
        foreach (PoamCorrection correction in found)
        {
            Corrections.Add(correction);
        }

        CorrectionCandidates.Clear();
        foreach (PoamUpdateItem item in PoamCorrections.ItemsNeedingCorrection(found))
        {
            CorrectionCandidates.Add(item);
        }
        // Set from the candidate rows after they are rebuilt, so it counts items, not individual
        // corrections.
        CorrectionCount = CorrectionCandidates.Count;

        // Errors first, then the case's own fixes, then suggestions.
        Proposals.Clear();
        // Errors sort first (highest Severity), then definite fixes before suggestions. A
        // correction with no fix sorts as a suggestion, since false orders before true. Ties go by
        // PoamItemId, ignoring case.
        foreach (PoamCorrection correction in found
                     .OrderByDescending(c => c.Severity)
                     .ThenBy(c => c.Fix?.IsSuggestion ?? true)
                     .ThenBy(c => c.Item.PoamItemId, StringComparer.OrdinalIgnoreCase))
        {
            Proposals.Add(new CorrectionProposal(correction, Describe(correction.Kind)));
        }
        // HasProposals is computed from Proposals, so it must be announced after the list is
        // rebuilt.
        OnPropertyChanged(nameof(HasProposals));

        // Surface the same information on each affected row itself, apart from
        // blank required fields.
        Dictionary<PoamUpdateItem, List<PoamCorrection>> byItem = found
            .Where(c => c.Kind != CorrectionKind.MissingRequiredField)
            .GroupBy(c => c.Item)
            .ToDictionary(g => g.Key, g => g.ToList());
        // Every row is visited, so a row flagged by the previous scan but clean now has its flag
        // text cleared.
        foreach (PoamUpdateItem item in Items)
        {
            if (byItem.TryGetValue(item, out List<PoamCorrection>? flags))
            {
                // For example, two corrections give "2 flags", and the detail has one line per
                // correction, such as "Raw Severity: <detail>  →  set <field> to <value>".
                item.FlagSummary = flags.Count == 1 ? "1 flag" : $"{flags.Count} flags";
                item.FlagDetail = string.Join(Environment.NewLine,
                    flags.Select(f => Describe(f.Kind) + ": " + f.Detail + DescribeFix(f)));
            }
            else
            {
                item.FlagSummary = "";
                item.FlagDetail = "";
            }
        }

        // This must follow the flag loop: RefreshValidationText splits each row's FlagDetail into
        // its issue lines.
        RefreshFlagState();
        RefreshValidationText();
        RefreshSelectedProblems();
        // Counts Error-severity corrections, including blank required fields, rather than rows.
        CorrectionErrorCount = found.Count(c => c.Severity == CorrectionSeverity.Error);
    }

    [RelayCommand]
    private async Task OpenCorrectionsAsync()
    {
        // Rescanning before the panel shows keeps it from showing results of an earlier scan.
        await RefreshCorrectionsAsync();
        IsCorrectionsOpen = true;
    }

    [RelayCommand]
    private void CloseCorrections() => IsCorrectionsOpen = false;

    /// <summary>
    /// Unlike FlagDetail, this includes blank required fields, matches rows by reference and joins
    /// with "\n". It reads Corrections as left by the last refresh.
    /// </summary>
    public string CorrectionSummaryFor(PoamUpdateItem item)
    {
        return string.Join("\n", Corrections
            .Where(c => ReferenceEquals(c.Item, item))
            .Select(c => Describe(c.Kind) + ": " + c.Detail));
    }

    private static string DescribeFix(PoamCorrection correction)
    {
        PoamCorrectionFix? fix = correction.Fix;
        if (fix is null)
        {
            return "";
        }

        // A blank or whitespace proposal is shown as "(blank)", so clearing a field still reads
        // clearly.
        string value = string.IsNullOrWhiteSpace(fix.ProposedValue) ? "(blank)" : fix.ProposedValue;
        string suggested = fix.IsSuggestion ? " (suggested)" : "";
        return $"  →  set {fix.Field} to {value}{suggested}";
    }

    private void RefreshValidationText()
    {
        // Previewed default values are keyed by display name, ignoring case, so a validation
        // issue's Field can be matched to its default.
        Dictionary<string, string> defaults = PoamDefaultsFill.Preview(Items, Defaults)
            .ToDictionary(t => t.DisplayName, t => t.Value, StringComparer.OrdinalIgnoreCase);

        foreach (PoamUpdateItem item in Items)
        {
            List<string> lines = new();
            int invalid = 0;
            foreach (PoamUpdateIssue issue in PoamUpdateValidation.Validate(item))
            {
                // The hint is added only when the issue's field has a previewed default.
                string hint = defaults.TryGetValue(issue.Field, out string? value) ? "  →  default is " + value : "";
                lines.Add(issue.Message + hint);
                if (issue.Kind == PoamIssueKind.InvalidValue)
                {
                    invalid++;
                }
            }

            // Lines so far come only from validation, so every non-InvalidValue issue counts as a
            // blank required field.
            int blank = lines.Count - invalid;
            if (item.FlagDetail.Length > 0)
            {
                lines.AddRange(item.FlagDetail.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            }

            // Issues are invalid values plus flag lines. For example, 2 blanks, 1 invalid value
            // and 2 flag lines make 5 lines, so blank is 2, issues is 3 and the summary is "2
            // blank, 3 issues".
            int issues = lines.Count - blank;
            string issueText = issues == 1 ? "1 issue" : $"{issues} issues";
            item.ValidationSummary = (blank, issues) switch
            {
                (0, 0) => "OK",
                (_, 0) => $"{blank} blank",
                (0, _) => issueText,
                _ => $"{blank} blank, {issueText}",
            };
            item.ValidationDetail = lines.Count == 0
                ? "No blank required fields, and nothing the scan disagrees with."
                : string.Join(Environment.NewLine, lines);
            // A row is clean only with no validation issue and no flag line.
            item.ValidationIsClean = lines.Count == 0;
        }
    }

    /// <summary>
    /// Kinds without a caption fall back to the enum member name.
    /// </summary>
    private static string Describe(CorrectionKind kind) => kind switch
    {
        CorrectionKind.NotOpenInTestResults => "Not open in test results",
        CorrectionKind.DevicesAffected => "Devices Affected",
        CorrectionKind.RawSeverity => "Raw Severity",
        CorrectionKind.MilestoneExpired => "Milestone expired",
        CorrectionKind.MilestoneExpiring => "Milestone due soon",
        CorrectionKind.MilestoneMissing => "No milestone",
        CorrectionKind.AbsentFromTestResults => "Gone from the scans",
        CorrectionKind.DeviceScanQuality => "Assets not scanned properly",
        CorrectionKind.MissingRequiredField => "Required field blank",
        _ => kind.ToString(),
    };

    /// <summary>
    /// Closes the corrections panel and selects the row for editing; a null parameter does nothing.
    /// </summary>
    [RelayCommand]
    private void EditCorrection(PoamUpdateItem? item)
    {
        if (item is not null)
        {
            IsCorrectionsOpen = false;
            SelectedItem = item;
        }
    }

    public bool HasBulkWarning => !string.IsNullOrEmpty(BulkWarning);

    [RelayCommand]
    private void OpenBulkUpdate()
    {
        if (!HasSelection)
        {
            return;
        }
        // Groups are built once and then reused, and ResetBulkFields clears them, so every opening
        // starts with no field marked to apply.
        EnsureBulkGroups();
        ResetBulkFields();
        IsBulkUpdateOpen = true;
    }

    private void EnsureBulkGroups()
    {
        if (BulkGroups.Count > 0)
        {
            return;
        }
        // Choice lists are taken from the current statuses, sources and risk values when the
        // groups are first built, and are not rebuilt while groups exist.
        foreach (PoamBulkGroup group in PoamBulkFieldSet.Build(
            PoamStatuses, IdentificationSources, RiskValues))
        {
            BulkGroups.Add(group);
        }
    }

    private void ResetBulkFields()
    {
        foreach (PoamBulkField field in BulkGroups.SelectMany(g => g.Fields))
        {
            field.TextValue = "";
            field.Apply = false;
        }
        BulkWarning = null;
    }

    [RelayCommand]
    private void CancelBulkUpdate()
    {
        BulkWarning = null;
        IsBulkUpdateOpen = false;
    }

    /// <summary>Rejects Controls / APs entries that are not a control or an assessment procedure.</summary>
    private bool BulkControlsAreValid(IEnumerable<PoamBulkField> fields)
    {
        // Validation applies only when the Controls / APs field is marked to apply and non-empty;
        // otherwise it passes and leaves BulkWarning as it was.
        PoamBulkField? field = fields.FirstOrDefault(f => f.Key == "ControlsAps");
        if (field is null || !field.Apply || field.TextValue.Length == 0)
        {
            return true;
        }

        // Each entry between separators is trimmed and checked; every failing entry is collected
        // so the warning can quote them all.
        List<string> bad = field.TextValue
            .Split(PoamControlFormat.EntrySeparators, StringSplitOptions.RemoveEmptyEntries)
            .Select(t => t.Trim())
            .Where(t => !PoamControlFormat.IsControlOrAp(t))
            .ToList();
        if (bad.Count == 0)
        {
            BulkWarning = null;
            return true;
        }

        BulkWarning =
            "Controls / APs will not accept “" + string.Join("; ", bad) + "” — it takes a control or an assessment"
            + " procedure, such as AC-2, AC-2(3) or AC-2.1."
            + " Leave it blank if none applies.";
        return false;
    }

    [RelayCommand]
    private async Task ApplyBulkUpdateAsync()
    {
        // One flattened list is shared by validation and apply, so both see the same field values.
        List<PoamBulkField> fields = BulkGroups.SelectMany(g => g.Fields).ToList();
        if (!BulkControlsAreValid(fields))
        {
            return;
        }

        BulkWarning = null;
        // The panel closes only after validation passes; a rejected entry leaves it open with the
        // warning showing.
        IsBulkUpdateOpen = false;

        IsBusy = true;
        try
        {
            // Targets are captured before the edit runs. The selection is cleared only if the edit
            // completes, while the finally block always clears IsBusy.
            IReadOnlyList<PoamUpdateItem> targets = SelectedItems();
            await BatchEditAsync(() =>
            {
                foreach (PoamUpdateItem item in targets)
                {
                    PoamBulkFieldSet.Apply(item, fields);
                }
            });
            ClearSelection();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// IsLoaded picks the message: an open update with no items, or no update open at all.
    /// </summary>
    public string EmptyMessage => IsLoaded
        ? "This update has no items yet. Start with Add from Open Findings, Update Existing Items or Close Existing Items above."
        : "No POA&M update is open. Use New... to start one, or open one from the list or with Browse.\n\nThen: 1. Add new items from open findings, or bring in existing items to Update or Close.  2. Fix problems.  3. Check What Will Be Uploaded.  4. Export to eMASS.";

    public List<string> SecurityCheckChoices =>
        _checklist.SecurityCheckFields.Select(f => f.DisplayName).ToList();

    /// <summary>
    /// A picker is offered only when there are at least two security-check fields to choose
    /// between.
    /// </summary>
    public bool HasSecurityCheckChoice => _checklist.SecurityCheckFields.Count > 1;

    public bool HasSingleSecurityCheckField => !HasSecurityCheckChoice;

    public string SecurityCheckFieldName =>
        _checklist.SecurityCheckFields.FirstOrDefault()?.DisplayName ?? "";

    public int SecurityChecksFieldIndex
    {
        // Returns the position of the configured field, 0 when it is not found but fields exist,
        // and -1 when there are none.
        get
        {
            IReadOnlyList<VulnerabilityField> fields = _checklist.SecurityCheckFields;
            for (int index = 0; index < fields.Count; index++)
            {
                if (fields[index].Key.Equals(Defaults.SecurityChecksField, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
            }
            return fields.Count > 0 ? 0 : -1;
        }
        set
        {
            IReadOnlyList<VulnerabilityField> fields = _checklist.SecurityCheckFields;
            // Out-of-range indexes are ignored, and so is picking the current field, so defaults
            // are not reapplied for a no-op.
            if (value < 0 || value >= fields.Count)
            {
                return;
            }
            if (fields[value].Key.Equals(Defaults.SecurityChecksField, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            Defaults.SecurityChecksField = fields[value].Key;
            OnPropertyChanged(nameof(SecurityChecksFieldIndex));
            ApplyDefaultsAsync();
        }
    }

    public int DateIdentifiedSourceIndex
    {
        // The picker index is the enum's integer value, so positions in DateIdentifiedSources map
        // to enum values by direct cast.
        get => (int)Defaults.DateIdentifiedSource;
        set
        {
            if (value < 0 || value >= DateIdentifiedSources.Length)
            {
                return;
            }
            DateIdentifiedSource source = (DateIdentifiedSource)value;
            // Picking the current source returns early, so DefaultsEdited runs only on a real
            // change.
            if (Defaults.DateIdentifiedSource == source)
            {
                return;
            }
            Defaults.DateIdentifiedSource = source;
            OnPropertyChanged(nameof(DateIdentifiedSourceIndex));
            DefaultsEdited();
        }
    }

    /// <summary>
    /// An unrecognised selection uses the loaded POA&amp;M's template, or Navy when that template
    /// is the enum default.
    /// </summary>
    private PoamTemplate ResolveExportTemplate() => SelectedExportTemplate switch
    {
        "Navy" => PoamTemplate.Navy,
        "Air Force" => PoamTemplate.AirForce,
        "Army" => PoamTemplate.Army,
        _ => _poam.Template != default ? _poam.Template : PoamTemplate.Navy,
    };

    public bool ChecklistAvailable => _checklist.IsAvailable;

    public bool HasPoamLoaded => _poam.HasData;

    public bool FindingPickerHasWarning => FindingPickerWarning.Length > 0;

    /// <summary>
    /// The caption shows the count only when there are close candidates; for example, 3 shows
    /// "Close Existing Items (3 fixed)…".
    /// </summary>
    public string CloseButtonText => CloseCandidateCount > 0
        ? $"Close Existing Items ({CloseCandidateCount} fixed)…"
        : "Close Existing Items…";
}
