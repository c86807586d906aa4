using System.Data;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using Telerik.Maui.Controls.Data;

namespace NorleRia.Views;

// Small set of helpers shared by the dashboard's per-tab grid code-behind files.
internal static class DashboardGrids
{
    // Lazily-loaded resource dictionary holding the chip/count templates
    // reused by the dynamic per-status/severity columns.
    private static DashboardResources _templates;
    /// <summary>
    /// Created on first use and then shared by every hooked grid.
    /// </summary>
    private static DashboardResources Templates => _templates ??= new DashboardResources();

    // Maps column property name -> DashboardResources template key.
    private static readonly Dictionary<string, string> SeverityColumnTemplates = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Severity"]          = "ChipSeverity",      // custom chip (critical/high/medium/low)
        ["Calculated Severity"] = "ChipDodSeverity", // custom-styled raw DB value
        ["STIG Severity"]     = "ChipStigSeverity",  // custom-styled raw DB value
        ["Very High"]         = "CountVeryHigh",
        ["Critical"]          = "CountCritical",
        ["High"]              = "CountHigh",
        ["Medium"]            = "CountMedium",
        ["Low"]               = "CountLow",
    };

    // Subscribes to a dashboard breakdown grid for automatic severity/count styling.
    //
    // Columns are created/loaded dynamically after the grid appears, and
    // can come in over several passes. So on every columns change the
    // styling is re-applied, and on every new dataset (ItemsSource
    // change / grid loaded) it is applied repeatedly for a short while.
    public static void HookSeverityStyling(RadDataGrid grid)
    {
        // Column batches can arrive after load, so each change re-applies styling; columns already
        // templated are skipped, so repeats only touch new ones.
        grid.Columns.CollectionChanged += (_, _) => StyleSeverityColumns(grid);
        grid.Loaded += (_, _) => _ = StyleSeverityColumnsRepeatedly(grid);
        grid.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(RadDataGrid.ItemsSource))
                _ = StyleSeverityColumnsRepeatedly(grid);
        };
    }

    /// <summary>
    /// Polls up to 40 x 25 ms (about 1 s) for columns, then styles six times 50 ms apart, covering
    /// columns that land in later passes. If none appear it still runs the six passes, which then
    /// match nothing.
    /// </summary>
    private static async Task StyleSeverityColumnsRepeatedly(RadDataGrid grid)
    {
        // Wait (briefly) for the first columns to show up.
        for (int i = 0; i < 40 && grid.Columns.Count == 0; i++)
            await Task.Delay(25);

        for (int i = 0; i < 6; i++)
        {
            StyleSeverityColumns(grid);
            await Task.Delay(50);
        }
    }

    private static void StyleSeverityColumns(RadDataGrid grid)
    {
        foreach (DataGridColumn column in grid.Columns)
        {
            // Only text columns with no template yet and a name in the map (case-insensitive) are
            // changed, so any template set elsewhere is kept.
            if (column is DataGridTextColumn textColumn
                && textColumn.PropertyName is { } name
                && textColumn.CellContentTemplate == null // don't override an existing template
                && SeverityColumnTemplates.TryGetValue(name, out var templateKey))
            {
                // The cast throws if the dictionary entry under this key is not a DataTemplate.
                textColumn.CellContentTemplate = (DataTemplate)Templates[templateKey];
            }
        }
    }

    // The DataRowView for the row just selected, taken from AddedItems either directly or through a selected cell.
    public static DataRowView AddedRow(DataGridSelectionChangedEventArgs e) =>
        e.AddedItems?.OfType<DataRowView>().FirstOrDefault()
        ?? e.AddedItems?.OfType<DataGridCellInfo>().Select(c => c.Item).OfType<DataRowView>().FirstOrDefault();

    // Shows a brief "Copied" confirmation on the clicked button.
    public static async Task FlashCopied(object sender)
    {
        if (sender is RadButton btn)
        {
            // A second click during the 1.2 s delay would capture "Copied" as the original text.
            var original = btn.Text;
            btn.Text = "Copied";
            await Task.Delay(1200);
            btn.Text = original;
        }
    }

    // Keeps at most one filter of type TFilter on the grid: removes an existing one and adds a new one driven by `key`
    // (or nothing, when the key is empty (i.e. clearing the filter)).
    public static void ApplyCardFilter<TFilter>(RadDataGrid grid, string key, Func<string, IFilter> make) where TFilter : IFilter
    {
        // Remove any existing filter of this type.
        for (var i = grid.FilterDescriptors.Count - 1; i >= 0; i--)
        {
            // Only delegate filters whose Filter is a TFilter are removed; other filters on the
            // grid stay. The loop runs backwards so RemoveAt does not shift unvisited entries.
            if (grid.FilterDescriptors[i] is DelegateFilterDescriptor { Filter: TFilter })
                grid.FilterDescriptors.RemoveAt(i);
        }

        // Null or empty key leaves the grid with no filter of this type, showing all rows.
        if (!string.IsNullOrEmpty(key))
            grid.FilterDescriptors.Add(new DelegateFilterDescriptor { Filter = make(key) });
    }
}
