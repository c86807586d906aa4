using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using NorleRia.DataStores;
using NorleRia.Helpers;
using NorleRia.Messages;
using NorleRia.Services;
using VelriLio.ReportKit.Slides;

namespace NorleRia.ViewModels;

/// <summary>
/// Backs <c>SlideBuilderView</c>: turns the Nessus findings table into a slide deck.
///
/// Everything a user decides about the slides lives in a <see cref="FindingSlideDefinition"/>, and this view
/// model is the form that edits one: which columns, in what order, how a combined cell summarises the findings
/// in its row, how to combine findings into rows, which findings to keep, how to sort them, and how the slides
/// are laid out.
/// </summary>
public sealed partial class SlideBuilderViewModel : ObservableObject
{
    const string LoadedOrder = "(as loaded)";
    const string NothingElse = "(nothing else)";
    const string CombinedGroup = "Combined rows";

    readonly DataTableCoordinator _coordinator;
    readonly ISettingsService _settings;

    readonly FindingSlideStore _store = new(Path.Combine(FileSystem.AppDataDirectory, "slide-definitions.json"));
    readonly Dictionary<string, SlideColumnChoice> _choices = new(StringComparer.Ordinal);
    readonly Dictionary<string, FindingAggregate> _aggregates = new(StringComparer.Ordinal);

    bool _loading;
    int _previewGeneration;

    // The page's scalar settings: the indexes point into the lists below and bind to the pickers'
    // SelectedIndex. Changing one re-composes the preview.
    [ObservableProperty] int _matchIndex, _sortIndex, _thenSortIndex;
    [ObservableProperty] bool _sortDescending, _thenSortDescending;
    [ObservableProperty] bool _summarySlide, _colorSeverity;
    [ObservableProperty] int _starterIndex;
    [ObservableProperty] int _sizeIndex, _fontIndex;
    [ObservableProperty] bool _isCombining;
    [ObservableProperty] int _groupIndex, _thenIndex;
    [ObservableProperty] bool _isExporting;
    int _columnsPerRow;

    [ObservableProperty] string _definitionName = string.Empty;
    [ObservableProperty] int _savedIndex = -1;
    [ObservableProperty] string _title = string.Empty;

    // Held as text rather than doubles, so the view's bare entries bind two-way and Apply refills them.
    [ObservableProperty] string _marginTop = "1";
    [ObservableProperty] string _marginBottom = "0.5";
    [ObservableProperty] string _marginLeft = "0.5";
    [ObservableProperty] string _marginRight = "0.5";
    [ObservableProperty] string _fontSize = "10";
    [ObservableProperty] string _minFontSize = "8";
    [ObservableProperty] bool _showPageNumbers = true;
    [ObservableProperty] string _listLimit = "10";
    [ObservableProperty] string _preview = string.Empty;
    [ObservableProperty] string _status = string.Empty;

    partial void OnMatchIndexChanged(int value) => QueuePreview();
    partial void OnSortIndexChanged(int value) => QueuePreview();
    partial void OnSortDescendingChanged(bool value) => QueuePreview();
    partial void OnThenSortIndexChanged(int value) => QueuePreview();
    partial void OnThenSortDescendingChanged(bool value) => QueuePreview();
    partial void OnSummarySlideChanged(bool value) => QueuePreview();
    partial void OnColorSeverityChanged(bool value) => QueuePreview();
    partial void OnTitleChanged(string value) => QueuePreview();
    partial void OnSizeIndexChanged(int value) => QueuePreview();
    partial void OnMarginTopChanged(string value) => QueuePreview();
    partial void OnMarginBottomChanged(string value) => QueuePreview();
    partial void OnMarginLeftChanged(string value) => QueuePreview();
    partial void OnMarginRightChanged(string value) => QueuePreview();
    partial void OnFontIndexChanged(int value) => QueuePreview();
    partial void OnFontSizeChanged(string value) => QueuePreview();
    partial void OnMinFontSizeChanged(string value) => QueuePreview();
    partial void OnShowPageNumbersChanged(bool value) => QueuePreview();
    partial void OnIsCombiningChanged(bool value) => GroupingChanged();
    partial void OnGroupIndexChanged(int value) => GroupingChanged();
    partial void OnThenIndexChanged(int value) => GroupingChanged();
    partial void OnListLimitChanged(string value) => QueuePreview();

    /// <summary>Lays each group's column choices out this many per row; 1 is one per row. The view sets it
    /// to fit its width, and a repeat of the same count does nothing.</summary>
    public void SetColumnsPerRow(int perRow)
    {
        // A width that fits no column still gets one per row. Zero or negative counts become 1.
        perRow = Math.Max(1, perRow);
        if (perRow == _columnsPerRow) return;
        _columnsPerRow = perRow;
        foreach (SlideColumnGroup group in ColumnGroups) group.Layout(perRow);
    }

    // A ticked column's widget, starting from the aggregate the definition holds for it.
    SlideColumnItem NewColumnItem(string name) =>
        new(name, this, _aggregates.TryGetValue(name, out FindingAggregate aggregate) ? aggregate : default);

    // Adding a column adds its item to the deck order; unticking removes it.
    void OnColumnToggled(SlideColumnChoice choice)
    {
        // The name check keeps a choice that is set again while already ticked from adding a
        // second item.
        if (choice.IsSelected && SelectedColumns.All(c => c.Name != choice.Name))
            SelectedColumns.Add(NewColumnItem(choice.Name));
        else if (!choice.IsSelected)
        {
            SlideColumnItem? item = SelectedColumns.FirstOrDefault(c => c.Name == choice.Name);
            if (item != null) SelectedColumns.Remove(item);
        }
        RefreshAggregateChoices();
        QueuePreview();
    }

    /// <summary>A column's widget picked a new aggregate.</summary>
    public void AggregateChanged(string name, FindingAggregate aggregate)
    {
        _aggregates[name] = aggregate;
        QueuePreview();
    }

    /// <summary>Moves a ticked column up or down the deck; past either end it stays put.</summary>
    public void MoveColumn(string name, int step)
    {
        // For example, the first column moved with step -1 gives to = -1 and returns unchanged. An
        // unknown name gives from = -1 and also returns.
        int from = SelectedColumns.ToList().FindIndex(c => c.Name == name), to = from + step;
        if (from < 0 || to < 0 || to >= SelectedColumns.Count) return;
        SelectedColumns.Move(from, to);
        QueuePreview();
    }

    public void RemoveColumn(string name)
    {
        // Unticking the choice runs OnColumnToggled, which removes the item and queues the
        // preview, so nothing more is needed here.
        if (_choices.TryGetValue(name, out SlideColumnChoice? choice)) choice.IsSelected = false;
    }

    /// <summary>
    /// The columns the combined row is keyed by: its lead, then one level of "within" under that lead.
    /// </summary>
    List<string> GroupColumns()
    {
        // Without combining there are no keys, and a saved definition then has an empty GroupBy.
        if (!IsCombining) return new List<string>();
        List<string> levels = new();
        if (GroupIndex >= 0 && GroupIndex < ColumnNames.Count) levels.Add(ColumnNames[GroupIndex]);
        // Index 0 of ThenColumns is "(nothing else)", so only picks from 1 up add a level. A
        // "within" equal to the lead is skipped, so choosing PluginIDNoURL for both keys rows by
        // that one column.
        if (ThenIndex > 0 && ThenIndex < ThenColumns.Count && !levels.Contains(ThenColumns[ThenIndex]))
            levels.Add(ThenColumns[ThenIndex]);
        return levels;
    }

    // The grouping fields gate the columns' aggregate choices: a column a row groups by holds one value per
    // row, so its widget is shut while it does.
    void GroupingChanged()
    {
        // During Apply this is skipped, and Apply refreshes once at its end.
        if (_loading) return;
        RefreshAggregateChoices();
        QueuePreview();
    }

    void RefreshAggregateChoices()
    {
        List<string> grouped = GroupColumns();
        foreach (SlideColumnGroup group in ColumnGroups.Where(g => g.Name == CombinedGroup)) group.IsVisible = IsCombining;
        foreach (SlideColumnItem column in SelectedColumns)
        {
            bool merged = grouped.Contains(column.Name);
            // The count columns already hold a per-row figure, and a grouped column has one value
            // per row. Only other columns get an aggregate picker, and only while combining.
            column.ShowAggregate = IsCombining && !merged && !FindingSlides.CountColumns.Contains(column.Name);
            column.Note = !IsCombining ? "" : merged ? "one per row"
                : column.Name == "Finding Count" ? "findings in the row"
                : column.Name == "Host Count" ? "hosts in the row"
                : "";
        }
    }

    public SlideBuilderViewModel(DataTableCoordinator coordinator, ISettingsService settings)
    {
        _coordinator = coordinator;
        _settings = settings;

        // The columns come from the table the slides are built from.
        ColumnNames = coordinator.Nessus._dtVulns.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
        SortColumns = new[] { LoadedOrder }.Concat(FindingSlides.CountColumns).Concat(ColumnNames).ToList();
        ThenColumns = new[] { NothingElse }.Concat(ColumnNames).ToList();
        ThenSortColumns = new[] { NothingElse }.Concat(FindingSlides.CountColumns).Concat(ColumnNames).ToList();
        // This must come before Apply, which needs _choices filled by BuildGroups.
        ColumnGroups = new ObservableCollection<SlideColumnGroup>(BuildGroups());
        // _columnsPerRow starts at 0, so this first call always lays the groups out.
        SetColumnsPerRow(4);
        SavedNames = new ObservableCollection<string>(_store.Load().Select(d => d.Name));

        Apply(FindingSlideDefinition.Default());

        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) =>
        {
            if (m.TableName == "_dtVulns")
                MainThread.BeginInvokeOnMainThread(QueuePreview);
        });
    }

    public List<string> ColumnNames { get; }
    public List<string> SortColumns { get; }
    public List<string> ThenColumns { get; }
    public List<string> ThenSortColumns { get; }

    // The ticked columns, in the order the deck lays them out; this order is what a definition saves.
    public ObservableCollection<SlideColumnItem> SelectedColumns { get; } = new();

    /// <summary>The column picker, grouped as the data store groups the columns.</summary>
    public ObservableCollection<SlideColumnGroup> ColumnGroups { get; }
    public ObservableCollection<SlideFilterItem> Filters { get; } = new();
    public ObservableCollection<string> SavedNames { get; }

    /// <summary>The picker's groups: the data store's own, then the columns none of them claims, then the
    /// counts that only combined rows have.</summary>
    IEnumerable<SlideColumnGroup> BuildGroups()
    {
        // The columns a group claims come out first; what's left over is the "other" group.
        var grouped = new HashSet<string>(StringComparer.Ordinal);
        foreach ((string name, string[] columns) in NessusDataStore.ColumnGroups)
        {
            List<string> held = columns.Where(ColumnNames.Contains).ToList();
            grouped.UnionWith(held);
            if (held.Count > 0)
                yield return new SlideColumnGroup(name, held.Select(FoldColumn).ToList());
        }

        List<string> other = ColumnNames.Where(c => !grouped.Contains(c)).ToList();
        if (other.Count > 0) yield return new SlideColumnGroup("Scan and file", other.Select(FoldColumn).ToList());

        // The combining columns ride along but stay out of the picker until the combined rows are switched on,
        // which is what shows this group.
        yield return new SlideColumnGroup(CombinedGroup, FindingSlides.CountColumns.Select(FoldColumn).ToList())
            { IsVisible = false };

        // This also registers each choice in _choices, and it only runs when the groups are
        // enumerated. The constructor therefore builds ColumnGroups before Apply, which looks
        // choices up here. The count columns are registered too, so a definition can tick them.
        SlideColumnChoice FoldColumn(string name) => _choices[name] = new SlideColumnChoice(name, OnColumnToggled);
    }

    public static string[] SlideSizes { get; } = { "16:9 (widescreen)", "4:3 (standard)" };
    public static string[] MatchModes { get; } = { "all of the rules", "any of the rules" };
    public static string[] Fonts { get; } = { "Calibri", "Arial", "Aptos", "Segoe UI", "Verdana" };
    public static string[] Starters { get; } = { "Plain table", "Findings Summary" };

    // Picking a saved definition loads it into the form.
    partial void OnSavedIndexChanged(int value)
    {
        // -1 is the "no pick" state set after a delete or a new definition, and it loads nothing.
        if (_loading || value < 0 || value >= SavedNames.Count) return;
        string name = SavedNames[value];
        FindingSlideDefinition? match = _store.Load().FirstOrDefault(d => d.Name == name);
        if (match == null)
        {
            return;
        }
        Apply(match);
        Status = $"Loaded \"{name}\".";
    }

    [RelayCommand]
    void AddFilter()
    {
        Filters.Add(NewFilterItem(new FindingFilterRule
            { Column = "Calculated Severity", Operator = FindingFilterOperator.Is, Value = "High" }));
        QueuePreview();
    }

    /// <summary>Writes the form into the named definition, replacing one with the same name.</summary>
    [RelayCommand]
    void SaveDefinition()
    {
        string name = DefinitionName.Trim();
        if (name.Length == 0) { Status = "Name the definition first."; return; }

        FindingSlideDefinition definition = Current();
        definition.Name = name;
        Reconcile(_store.Save(definition).Select(d => d.Name));
        // _loading keeps OnSavedIndexChanged from treating this index change as a pick, which
        // would reload the definition over the form.
        _loading = true;
        SavedIndex = SavedNames.IndexOf(name);
        _loading = false;
        Status = $"Saved \"{name}\".";
    }

    /// <summary>Removes the picked definition from the list.</summary>
    [RelayCommand]
    void DeleteDefinition()
    {
        if (SavedIndex < 0 || SavedIndex >= SavedNames.Count)
        {
            Status = "Pick a saved definition to delete.";
            return;
        }

        string name = SavedNames[SavedIndex];
        Reconcile(_store.Delete(name).Select(d => d.Name));
        // Set under _loading so clearing the pick doesn't run OnSavedIndexChanged.
        _loading = true;
        SavedIndex = -1;
        _loading = false;
        Status = $"Deleted \"{name}\".";
    }

    // Rebuilds one row of widgets from a filter rule.
    SlideFilterItem NewFilterItem(FindingFilterRule rule) =>
        new(ColumnNames, rule, QueuePreview, item => { Filters.Remove(item); QueuePreview(); });

    [RelayCommand]
    void NewDefinition()
    {
        // Clearing the saved pick under _loading leaves the form alone until Apply below fills it.
        _loading = true;
        SavedIndex = -1;
        _loading = false;
        if (StarterIndex == 1)
        {
            Apply(FindingSlideDefinition.FindingsSummary(_settings.UseDodSeverity ? "Calculated Severity" : "Nessus Severity"));
            Status = "Started from Findings Summary: every finding except informational, one row per plugin, after a summary slide. Save it under a name to keep your changes.";
            return;
        }
        Apply(FindingSlideDefinition.Default());
        Status = "Started a new definition.";
    }

    // The saved list is the store's, in its order; reconcile the combo to it, inserting and moving and
    // removing as few items as the difference needs so the selection isn't needlessly reset.
    void Reconcile(IEnumerable<string> names)
    {
        List<string> target = names.ToList();
        // Runs backwards so that RemoveAt doesn't shift the items still to be checked.
        for (int i = SavedNames.Count - 1; i >= 0; i--)
            if (!target.Contains(SavedNames[i])) SavedNames.RemoveAt(i);
        for (int i = 0; i < target.Count; i++)
        {
            int at = SavedNames.IndexOf(target[i]);
            // The index is capped at the current count, because Insert past the end throws. For
            // example, with target [a, b, c] and only [c] present, "a" goes in at 0 and "b" at 1.
            if (at < 0) SavedNames.Insert(Math.Min(i, SavedNames.Count), target[i]);
            else if (at != i) SavedNames.Move(at, i);
        }
    }

    void Apply(FindingSlideDefinition d)
    {
        // Invariant culture, so the text reads back through ParseNumber the same way whatever the
        // user's locale.
        string Num(double v) => v.ToString(CultureInfo.InvariantCulture);

        // While this is set, every property handler returns at once, so loading doesn't queue a
        // preview or refresh the aggregates once per field. That work is done once after the
        // finally.
        _loading = true;
        try
        {
            DefinitionName = d.Name;
            _aggregates.Clear();
            foreach (KeyValuePair<string, FindingAggregate> entry in d.Aggregates) _aggregates[entry.Key] = entry.Value;
            foreach (SlideColumnChoice choice in _choices.Values) choice.Set(d.Columns.Contains(choice.Name));
            // Rebuilt rather than reordered: a definition's deck order is the only thing its checkboxes can't say.
            SelectedColumns.Clear();
            // A saved column that this table doesn't have is dropped, and the deck order of the
            // rest is kept.
            foreach (string name in d.Columns.Where(_choices.ContainsKey)) SelectedColumns.Add(NewColumnItem(name));
            IsCombining = d.GroupBy.Count > 0;
            // If the lead column is missing, IndexOf gives -1, which becomes 0, the first column.
            // With no grouping, the picker still starts on PluginIDNoURL, so ticking "combine" has
            // a sensible lead.
            GroupIndex = Math.Max(0, ColumnNames.IndexOf(d.GroupBy.Count > 0 ? d.GroupBy[0] : "PluginIDNoURL"));
            // A definition loaded from elsewhere can key a row by a column the lists don't offer, which would
            // leave "within" with no pick; fall back to the top of the list like the lead does.
            ThenIndex = d.GroupBy.Count > 1 ? Math.Max(0, ThenColumns.IndexOf(d.GroupBy[1])) : 0;
            ListLimit = d.ListLimit.ToString(CultureInfo.InvariantCulture);

            Filters.Clear();
            foreach (FindingFilterRule rule in d.Filters) Filters.Add(NewFilterItem(rule));
            MatchIndex = d.MatchAll ? 0 : 1;
            // An empty sort column is saved for "as loaded", which sits at index 0. Current maps
            // index 0 back to empty, so the pair round-trips.
            SortIndex = Math.Max(0, SortColumns.IndexOf(d.SortColumn.Length == 0 ? LoadedOrder : d.SortColumn));
            SortDescending = d.SortDescending;
            // Same mapping as the sort above: an empty value stands for "(nothing else)" at index
            // 0.
            ThenSortIndex = Math.Max(0, ThenSortColumns.IndexOf(d.ThenSortColumn.Length == 0 ? NothingElse : d.ThenSortColumn));
            ThenSortDescending = d.ThenSortDescending;
            SummarySlide = d.SummarySlide;
            ColorSeverity = d.ColorSeverity;
            Title = d.Title;
            SizeIndex = d.Widescreen ? 0 : 1;
            MarginTop = Num(d.MarginTop);
            MarginBottom = Num(d.MarginBottom);
            MarginLeft = Num(d.MarginLeft);
            MarginRight = Num(d.MarginRight);
            // A font the list lacks falls back to the first, Calibri.
            FontIndex = Math.Max(0, Array.IndexOf(Fonts, d.FontName));
            FontSize = Num(d.FontSize);
            MinFontSize = Num(d.MinFontSize);
            ShowPageNumbers = d.ShowPageNumbers;
        }
        finally { _loading = false; }

        // The grouping handlers skip the aggregate widgets while _loading is set, so they are refreshed
        // once here against the loaded definition.
        RefreshAggregateChoices();
        QueuePreview();
    }

    internal static double ParseNumber(string? text, double fallback) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : fallback;

    FindingSlideDefinition Current()
    {
        // A default definition gives the fallbacks for any field whose text doesn't parse.
        var model = new FindingSlideDefinition();
        return new FindingSlideDefinition
        {
            Name = DefinitionName.Trim(),
            Columns = SelectedColumns.Select(c => c.Name).ToList(),
            GroupBy = GroupColumns(),
            Aggregates = SelectedColumns.Where(c => c.Aggregate != FindingAggregate.Values).ToDictionary(c => c.Name, c => c.Aggregate),
            ListLimit = int.TryParse(ListLimit, NumberStyles.Integer, CultureInfo.InvariantCulture, out int limit) && limit >= 0 ? limit : model.ListLimit,
            Filters = Filters.Select(f => f.ToRule()).ToList(),
            MatchAll = MatchIndex == 0,
            SortColumn = SortIndex > 0 && SortIndex < SortColumns.Count ? SortColumns[SortIndex] : string.Empty,
            SortDescending = SortDescending,
            ThenSortColumn = ThenSortIndex > 0 && ThenSortIndex < ThenSortColumns.Count ? ThenSortColumns[ThenSortIndex] : string.Empty,
            ThenSortDescending = ThenSortDescending,
            SummarySlide = SummarySlide,
            ColorSeverity = ColorSeverity,
            Title = Title ?? string.Empty,
            Widescreen = SizeIndex == 0,
            MarginTop = ParseNumber(MarginTop, model.MarginTop),
            MarginBottom = ParseNumber(MarginBottom, model.MarginBottom),
            MarginLeft = ParseNumber(MarginLeft, model.MarginLeft),
            MarginRight = ParseNumber(MarginRight, model.MarginRight),
            FontName = Fonts[Math.Clamp(FontIndex, 0, Fonts.Length - 1)],
            FontSize = ParseNumber(FontSize, model.FontSize),
            MinFontSize = ParseNumber(MinFontSize, model.MinFontSize),
            ShowPageNumbers = ShowPageNumbers,
        };
    }

    /// <summary>The layout pass's options for a definition.</summary>
    static SlideTableOptions Options(FindingSlideDefinition d) => new()
    {
        Size = d.Widescreen ? SlideSize.Widescreen : SlideSize.Standard,
        MarginTop = d.MarginTop,
        MarginBottom = d.MarginBottom,
        MarginLeft = d.MarginLeft,
        MarginRight = d.MarginRight,
        FontName = d.FontName,
        FontSize = d.FontSize,
        MinFontSize = Math.Min(d.MinFontSize, d.FontSize),
        Title = d.Title,
        ShowPageNumbers = d.ShowPageNumbers,
    };

    // Generation-token debounce: a change bumps the counter and waits; a change landing meanwhile bumps it
    // again, and the wait that wakes up to a different number yields to it.
    void QueuePreview()
    {
        if (_loading) return;
        // Each change takes a new number; only the newest one's wait goes on to build the preview.
        int generation = ++_previewGeneration;
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Task.Delay(400);
            // A change made during the 400 ms wait has bumped the counter, so this older wait
            // stops and leaves the work to the newer one.
            if (generation != _previewGeneration) return;

            FindingSlideDefinition d = Current();
            SlideTableOptions options = Options(d);
            // Checked before the table is built, since no ticked columns means nothing to lay out.
            if (d.Columns.Count == 0) { Preview = "Tick at least one column."; return; }
            if (options.Problem() is string setupProblem) { Preview = setupProblem; return; }

            FindingSlideTable table = FindingSlides.BuildTable(_coordinator.Nessus._dtVulns, d, _settings.AggregateHostsFirst);
            if (table.Rows.Count == 0) { Preview = "No findings match."; return; }
            // Rows can exist with no headers when only Finding Count or Host Count is ticked and
            // findings aren't combined, because those columns only apply to combined rows.
            if (table.Headers.Count == 0)
            {
                Preview = "Tick at least one column (Finding Count and Host Count only show when findings are combined).";
                return;
            }
            // Rows are measured against the real font, off the main thread.
            SlideTablePlan plan = await Task.Run(() =>
            {
                using var measurer = new SkiaTextMeasurer(options.FontName);
                return SlideTableLayout.Compute(table.Headers, table.Rows, options, measurer);
            });
            // This is checked again because the measuring await can outlast another change.
            // Without it, a slower, older layout could overwrite the preview of a newer one.
            if (generation != _previewGeneration) return;
            // The summary slide isn't part of the table plan, so it is counted separately.
            int pageCount = plan.Pages.Count + (d.SummarySlide ? 1 : 0);
            Preview = $"{Counted(table.FindingCount, table.Rows.Count, d)} on {pageCount:N0} slide{(pageCount == 1 ? "" : "s")}"
                + (d.SummarySlide ? " (a summary, then the table)" : "")
                + $", at {plan.FontSize:0.#} pt"
                + (plan.FontSize < options.FontSize ? $" (shrunk from {options.FontSize:0.#} pt to fit the columns)" : "")
                + (plan.TruncatedCells > 0 ? $". {plan.TruncatedCells:N0} cell{(plan.TruncatedCells == 1 ? " is" : "s are")} too long for a slide and will be cut short." : ".");
        });
    }

    /// <summary>Builds the deck and saves it through the OS picker.</summary>
    [RelayCommand]
    async Task ExportAsync()
    {
        FindingSlideDefinition d = Current();
        SlideTableOptions options = Options(d);
        if (d.Columns.Count == 0) { Status = "Tick at least one column."; return; }
        if (options.Problem() is string setupProblem) { Status = setupProblem; return; }

        FindingSlideTable table = FindingSlides.BuildTable(_coordinator.Nessus._dtVulns, d, _settings.AggregateHostsFirst);

        if (table.Rows.Count == 0) { Status = "No findings match, so there's nothing to export."; return; }
        if (table.Headers.Count == 0) { Status = "Tick at least one column."; return; }
        // The summary and cell colours are worked out on the main thread before export starts,
        // from the same definition as the table.
        SlideSummary? summary = d.SummarySlide ? SummaryFor(FindingSlides.Summarize(_coordinator.Nessus._dtVulns, d), d) : null;
        var cellStyle = d.ColorSeverity ? SeverityStyle(table) : null;

        IsExporting = true;
        Status = "Building the slides…";
        try
        {
            // Built off the main thread; a failure shows in the status line.
            (byte[] bytes, SlideTablePlan plan) = await Task.Run(() =>
            {
                using var buffer = new MemoryStream();
                // The bytes are copied out so the buffer can be disposed inside the task. The null
                // argument is passed as the writer's fifth parameter.
                SlideTablePlan planResult = PptxTableWriter.Write(buffer, table.Headers, table.Rows, options, null, summary, cellStyle);
                return (buffer.ToArray(), planResult);
            });

            using var output = new MemoryStream(bytes);
            // The saver is given a fresh stream at position 0 over the built bytes.
            FileSaverResult result = await FileSaver.Default.SaveAsync(FileName(d), output);
            int pageCount = plan.Pages.Count + (summary != null ? 1 : 0);
            Status = result.IsSuccessful
                ? $"Saved {Counted(table.FindingCount, table.Rows.Count, d)} on {pageCount:N0} slide{(pageCount == 1 ? "" : "s")} to {result.FilePath}."
                : result.Exception is null or OperationCanceledException ? "Export cancelled." : $"Couldn't save: {result.Exception.Message}";
        }
        catch (Exception ex) { Status = $"Export failed: {ex.Message}"; }
        finally { IsExporting = false; }
    }

    // The count line: the findings, and when they were combined, the rows they went into and what keyed them.
    static string Counted(int findings, int rows, FindingSlideDefinition d) =>
        d.GroupBy.Count == 0
            ? $"{findings:N0} finding{(findings == 1 ? "" : "s")}"
            : $"{findings:N0} finding{(findings == 1 ? "" : "s")} in {rows:N0} row{(rows == 1 ? "" : "s")} (one per {string.Join(" and ", d.GroupBy.Select(FindingSlides.Heading))})";

    static SlideSummary SummaryFor(FindingSlideSummary summary, FindingSlideDefinition d)
    {
        var slide = new SlideSummary
        {
            Title = d.Title,
            BarsTitle = summary.SeverityColumn.Length > 0 ? "Findings by " + summary.SeverityColumn : null,
        };
        slide.ScopeLines.AddRange(summary.Scope);
        // Counts are formatted invariantly, with singular labels for exactly one.
        slide.Tiles.Add(new SlideSummaryTile(summary.Findings.ToString("N0", CultureInfo.InvariantCulture), summary.Findings == 1 ? "Finding" : "Findings", null));
        slide.Tiles.Add(new SlideSummaryTile(summary.Hosts.ToString("N0", CultureInfo.InvariantCulture), summary.Hosts == 1 ? "Host" : "Hosts", null));
        if (summary.Plugins > 0)
            slide.Tiles.Add(new SlideSummaryTile(summary.Plugins.ToString("N0", CultureInfo.InvariantCulture), summary.Plugins == 1 ? "Plugin" : "Plugins", null));
        // The serious tile appears only when some tier is at level 3 or above. It takes its colour
        // from the label of the first tier.
        if (summary.Tiers.Any(t => t.Level >= 3))
            slide.Tiles.Add(new SlideSummaryTile(summary.Serious.ToString("N0", CultureInfo.InvariantCulture), summary.SeriousLabel(" and "), FindingSlides.SeverityColor(summary.Tiers[0].Label)));
        foreach (SeverityTally tier in summary.Tiers)
            slide.Bars.Add(new SlideSummaryBar(tier.Label, tier.Findings,
                tier.Findings.ToString("N0", CultureInfo.InvariantCulture) + " (" + FindingSlides.Percent(tier.Findings, summary.Findings) + ")",
                FindingSlides.SeverityColor(tier.Label) ?? "7F7F7F"));
        slide.Notes.AddRange(summary.Notes);
        return slide;
    }

    /// <summary>
    /// Colours the cells of the table's severity columns (<see cref="FindingSlides.SeverityColumns"/>) by their
    /// severity; null when the table shows none of those columns.
    /// </summary>
    static Func<int, int, SlideCellStyle?>? SeverityStyle(FindingSlideTable table)
    {
        HashSet<int> severityColumns = table.Columns
            .Select((c, i) => (c, i)).Where(x => FindingSlides.SeverityColumns.Contains(x.c)).Select(x => x.i).ToHashSet();
        // Null means no cell styling at all, rather than a function that never returns a style.
        if (severityColumns.Count == 0) return null;
        return (row, column) =>
        {
            if (severityColumns.Contains(column)
                && FindingSlides.SeverityColor(table.Rows[row][column]) is string color)
                return SlideCellStyle.On(color, false);
            return null;
        };
    }

    static string FileName(FindingSlideDefinition d)
    {
        // The title wins over the name, and "Findings" is used when both are blank.
        string stem = string.IsNullOrWhiteSpace(d.Title) ? (d.Name.Length > 0 ? d.Name : "Findings") : d.Title;
        // Characters the OS forbids in file names become '-'. For example, the title "Q1/Scan"
        // saves as "Q1-Scan.pptx".
        foreach (char c in Path.GetInvalidFileNameChars()) stem = stem.Replace(c, '-');
        return stem.Trim() + ".pptx";
    }
}
