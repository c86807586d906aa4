/*
 * Exercises the data grid kit on live grids: the xlsx and CSV exports, layouts saved per grid key,
 * the toolbar's column chooser, layout manager and details toggle, row selection, the dialog
 * overlay and column defaults. Each test builds a fresh grid over the same three fixed rows. Where
 * buttons must be tapped, it mounts the grid with a toolbar as the detail page. Save dialogs are
 * answered by queuing a path in a new temp folder. Persistence runs asynchronously, so tests poll
 * the store or sleep before checking what was saved or restored. Keyed tests use a new GUID each
 * run, so layouts saved earlier are not picked up.
 */
using System.Text;
using ClosedXML.Excel;
using MauiHost;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.DataGridKit.Commands;
using VelriLio.Maui.DataGridKit.Selection;
using VelriLio.Maui.DataGridKit.Stores;
using VelriLio.Maui.DataGridKit.Toolbar;

namespace NorleRia.Tests;

[Collection("app")]
public class GridKitTests(AppHost app)
{
    public sealed record Finding(string Host, int Port, string Note);

    /// <summary>
    /// Two rows share a host, so grouping yields one group of two. The notes hold a comma and
    /// embedded quotes to exercise CSV quoting.
    /// </summary>
    static readonly Finding[] Rows =
    [
        new("alpha", 443, "tls, weak"),
        new("beta", 22, "ssh"),
        new("alpha", 80, "plain \"http\""),
    ];

    /// <summary>
    /// Columns are declared explicitly, so by index they are Host, Port, Note. Passing a key opts
    /// the grid into saved layouts.
    /// </summary>
    static RadDataGrid NewGrid(string? key = null)
    {
        var grid = new RadDataGrid { ItemsSource = Rows.ToList(), AutoGenerateColumns = false };
        grid.Columns.Add(new DataGridTextColumn { PropertyName = "Host", HeaderText = "Host" });
        grid.Columns.Add(new DataGridNumericalColumn { PropertyName = "Port", HeaderText = "Port" });
        grid.Columns.Add(new DataGridTextColumn { PropertyName = "Note", HeaderText = "Note" });
        if (key is not null)
            GridPersistence.SetKey(grid, key);
        return grid;
    }

    /// <summary>Shows a toolbar over the grid on a page of its own, the way the kit's callers lay them out.</summary>
    DataGridToolbar Show(RadDataGrid grid)
    {
        return app.Run(() =>
        {
            var toolbar = new DataGridToolbar { AssociatedDataGrid = grid, ExcelFileName = "findings.xlsx", CsvFileName = "findings.csv" };
            var layout = new Grid { RowDefinitions = { new(GridLength.Auto), new(GridLength.Star) } };
            layout.Add(toolbar, 0, 0);
            layout.Add(grid, 0, 1);
            ((FlyoutPage)app.Host.Window.Page!).Detail = new ContentPage { Content = layout };
            return toolbar;
        });
    }

    /// <summary>
    /// Queues the path the export's save dialog will take; a fresh folder keeps an earlier file
    /// from satisfying File.Exists.
    /// </summary>
    string Answer(string fileName)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("gridkit-").FullName, fileName);
        app.Host.Answers.Enqueue(path);
        return path;
    }

    /// <summary>
    /// At the deadline this fails inside the loop with a message naming what it waited for.
    /// </summary>
    static void WaitFor(Func<bool> done, string what)
    {
        var until = DateTime.UtcNow.AddSeconds(20);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < until, $"timed out waiting for {what}");
            Thread.Sleep(100);
        }
    }

    [Fact]
    public void Start_registers_both_exporters_and_the_json_layout_store()
    {
        // Touching Host starts the app, whose start-up registers the handlers checked below.
        _ = app.Host;
        // The handlers are delegates, so they are identified by method name and declaring type.
        Assert.Equal(nameof(TelerikSpreadProcessingExporter.RunAsync), GridCommands.ExportHandler?.Method.Name);
        Assert.Equal(typeof(TelerikSpreadProcessingExporter), GridCommands.ExportHandler?.Method.DeclaringType);
        Assert.Equal(typeof(CsvExporter), GridCommands.CsvExportHandler?.Method.DeclaringType);
        Assert.IsType<JsonFileGridStateStore>(GridPersistence.Store);
    }

    [Fact]
    public void Toolbar_exports_the_grouped_grid_to_xlsx_with_group_rows_and_the_about_sheet()
    {
        var grid = NewGrid();
        // Grouping by Host gives "alpha (2)" followed by its rows, then "beta (1)" followed by its
        // row.
        grid.GroupDescriptors.Add(new PropertyGroupDescriptor { PropertyName = "Host" });
        // This label and value end up on the About sheet and are read back from cell B2.
        GridExportInfo.SetLines(grid, [new("Scope", "All scans")]);
        Show(grid);
        var path = Answer("findings.xlsx");

        // The toolbar button runs the registered exporter, which saves to the queued path in the
        // background; hence the wait for the file.
        app.Run(() => Screen.Execute(app.Host, "tap ExportExcel"));
        WaitFor(() => File.Exists(path), "the xlsx");

        using var book = new XLWorkbook(path);
        var sheet = book.Worksheet(1);
        Assert.Equal(["Host", "Port", "Note"], Enumerable.Range(1, 3).Select(c => sheet.Cell(1, c).GetString()));
        // Row 1 is the header. Group rows carry the key and its count, and item rows keep source
        // order within a group, so 443 is on row 3 and the quoted note on row 4.
        Assert.Equal("alpha (2)", sheet.Cell(2, 1).GetString());
        Assert.Equal(443, sheet.Cell(3, 2).GetDouble());
        Assert.Equal("plain \"http\"", sheet.Cell(4, 3).GetString());
        Assert.Equal("beta (1)", sheet.Cell(5, 1).GetString());
        Assert.Equal("ssh", sheet.Cell(6, 3).GetString());
        // Item rows are outlined one level under their group, while group rows stay at level 0.
        Assert.Equal(1, sheet.Row(3).OutlineLevel);
        Assert.Equal(0, sheet.Row(5).OutlineLevel);
        Assert.Equal("All scans", book.Worksheet("About").Cell(2, 2).GetString());
    }

    [Fact]
    public void Csv_export_writes_the_visible_columns_of_the_filtered_sorted_rows_with_a_bom()
    {
        var grid = NewGrid();
        // Port is hidden and Note kept. The filter keeps ports above 30 (443 and 80), and the
        // ascending sort puts 80 first.
        grid.Columns[2].IsVisible = true;
        grid.Columns[1].IsVisible = false;
        grid.SortDescriptors.Add(new PropertySortDescriptor { PropertyName = "Port" });
        grid.FilterDescriptors.Add(new DelegateFilterDescriptor { Filter = new PortAbove(30) });
        var path = Answer("findings.csv");

        // Called directly rather than through the toolbar, so it is awaited and the file exists
        // once it returns.
        app.Run(() => GridCommands.ExportToCsvAsync(grid, "findings")).GetAwaiter().GetResult();

        var bytes = File.ReadAllBytes(path);
        // The file starts with the 3-byte UTF-8 BOM, and the rest splits on the platform newline.
        Assert.Equal(Encoding.UTF8.GetPreamble(), bytes[..3]);
        // Fields holding a comma or quote are wrapped in quotes, with inner quotes doubled.
        Assert.Equal(["Host,Note", "alpha,\"plain \"\"http\"\"\"", "alpha,\"tls, weak\""],
            Encoding.UTF8.GetString(bytes[3..]).TrimEnd().Split(Environment.NewLine));
    }

    /// <summary>
    /// Filter shared by the CSV and selection tests. It casts each item, so it only suits grids
    /// bound to Finding rows.
    /// </summary>
    sealed class PortAbove(int port) : Telerik.Maui.Controls.Data.IFilter
    {
        public bool PassesFilter(object item) => ((Finding)item).Port > port;
    }

    [Fact]
    public void A_saved_layout_comes_back_on_a_new_grid_with_the_same_key()
    {
        var key = "GridKitTests." + Guid.NewGuid().ToString("N");
        var first = app.Run(() => NewGrid(key));
        Show(first);
        // The tracker restores first, then follows the user's changes.
        Thread.Sleep(2000);
        app.Run(() =>
        {
            first.Columns[0].Width = 250;
            first.Columns[2].IsVisible = false;
            first.SortDescriptors.Add(new PropertySortDescriptor { PropertyName = "Port", SortOrder = SortOrder.Descending });
            return first;
        });
        // Automatic saves go under "__auto__". Polling stops once the saved state holds the sort,
        // the width and the hidden column.
        WaitFor(() => GridPersistence.Store.LoadAsync(key, "__auto__").Result is { } s
            && s.Sorts.Count == 1 && s.Columns[0].Width == 250 && !s.Columns[2].IsVisible, "the layout to be saved");

        // A grid with the same key gets the saved state once shown; the sort appearing marks that
        // the restore has run.
        var second = app.Run(() => NewGrid(key));
        Show(second);
        WaitFor(() => second.SortDescriptors.Count == 1, "the layout to be restored");

        Assert.Equal(250, second.Columns[0].Width);
        Assert.False(second.Columns[2].IsVisible);
        // The restored descending Port sort orders the three rows 443, 80, 22.
        Assert.Equal([443, 80, 22], app.Run(() => second.GetDataView().Items.Cast<Finding>().Select(f => f.Port).ToList()));
    }

    [Fact]
    public void Excel_export_splits_text_longer_than_a_cell_over_stacked_rows()
    {
        // A single 70,000-character note is more than one xlsx cell can hold (32,767 characters).
        var grid = app.Run(() => new RadDataGrid { ItemsSource = new[] { new Finding("gamma", 8080, new string('x', 70_000)) } });
        app.Run(() => { grid.Columns.Add(new DataGridTextColumn { PropertyName = "Host", HeaderText = "Host" }); grid.Columns.Add(new DataGridTextColumn { PropertyName = "Note", HeaderText = "Note" }); return grid; });
        var path = Answer("long.xlsx");

        app.Run(() => GridCommands.ExportToExcelAsync(grid, "long")).GetAwaiter().GetResult();

        using var book = new XLWorkbook(path);
        var sheet = book.Worksheet(1);
        Assert.Equal("gamma", sheet.Cell(2, 1).GetString());
        // The first two cells are full at 32,767 characters. Each carries 32,742 characters of the
        // text, with the rest taken by the continuation suffix. The third cell holds what is left:
        // 70,000 − 65,484 = 4,516.
        Assert.Equal([32_767, 32_767, 70_000 - 2 * 32_742], Enumerable.Range(2, 3).Select(r => sheet.Cell(r, 2).GetString().Length));
        Assert.EndsWith("[…continued in next row]", sheet.Cell(2, 2).GetString());
        // Only the long column spills over; the other cells of continuation rows stay empty.
        Assert.True(sheet.Cell(3, 1).IsEmpty());
    }

    [Fact]
    public void Column_chooser_from_the_toolbar_hides_a_column_and_show_all_brings_it_back()
    {
        var grid = app.Run(() => NewGrid());
        Show(grid);
        app.Run(() => Screen.Execute(app.Host, "tap ColumnChooser"));

        // The chooser lists one row per column, so the Port checkbox is found by the label beside
        // it in the same layout.
        var port = app.Run(() => Screen.Walk(app.Host.ShownPage!).OfType<RadCheckBox>().Single(c => c.Parent is Layout l && l.Children.OfType<Label>().Any(t => t.Text == "Port")));
        app.Run(() => port.IsChecked = false);
        // Unchecking acts on the grid at once, with no apply step.
        Assert.False(grid.Columns[1].IsVisible);

        app.Run(() => Screen.Execute(app.Host, "tap Show All"));
        Assert.True(grid.Columns[1].IsVisible);
        app.Run(() => Screen.Execute(app.Host, "tap Close"));
        // Close removes the dialog overlay from the page.
        Assert.Empty(app.Run(() => Screen.Walk(app.Host.ShownPage!).OfType<VelriLio.Maui.DataGridKit.Controls.DialogOverlay>().ToList()));
    }

    [Fact]
    public void Layout_manager_saves_a_named_layout_and_loads_it_back()
    {
        var grid = app.Run(() => NewGrid("GridKitTests.Named." + Guid.NewGuid().ToString("N")));
        Show(grid);
        app.Run(() => Screen.Execute(app.Host, "tap ManageLayouts"));
        // The column is hidden before saving, so the named layout records Port as hidden.
        app.Run(() => { grid.Columns[1].IsVisible = false; return Screen.Execute(app.Host, "set LayoutName Compact"); });
        app.Run(() => Screen.Execute(app.Host, "tap SaveLayout"));
        // A saved layout is listed as an element whose automation id is "Load " plus its name.
        WaitFor(() => app.Run(() => Screen.Walk(app.Host.ShownPage!).Any(e => e.AutomationId == "Load Compact")), "the saved layout to be listed");

        // Showing the column again means only a successful load can hide it.
        app.Run(() => grid.Columns[1].IsVisible = true);
        app.Run(() => Screen.Execute(app.Host, "tap Load Compact"));
        WaitFor(() => !grid.Columns[1].IsVisible, "the layout to be loaded");
    }

    [Fact]
    public void Details_toggle_raises_its_event_and_is_kept_for_the_grid_key()
    {
        var key = "GridKitTests.Details." + Guid.NewGuid().ToString("N");
        var toolbar = Show(app.Run(() => NewGrid(key)));
        var seen = new List<bool>();
        // The toggle is shown only with this option on, and it starts on.
        app.Run(() => { toolbar.ShowDetailsOnClickOption = true; toolbar.DetailsOnRowClickChanged += (_, on) => seen.Add(on); return toolbar; });
        Assert.True(toolbar.DetailsOnRowClick);

        app.Run(() => Screen.Execute(app.Host, "tap DetailsOnClick"));

        // One tap raises the event once, carrying the new value false.
        Assert.Equal([false], seen);
        // A new toolbar over a grid with the same key reads the stored choice back as off.
        var again = Show(app.Run(() => NewGrid(key)));
        Assert.False(again.DetailsOnRowClick);
    }

    [Fact]
    public void Row_selection_keeps_the_bound_list_in_step_and_the_commands_act_on_shown_rows()
    {
        var chosen = new System.Collections.ObjectModel.ObservableCollection<object>();
        var grid = app.Run(() =>
        {
            var g = NewGrid();
            // Enabling selection adds a selection column at index 0, ahead of the declared
            // columns.
            GridRowSelection.SetIsEnabled(g, true);
            GridRowSelection.SetSelectedItems(g, chosen);
            g.FilterDescriptors.Add(new DelegateFilterDescriptor { Filter = new PortAbove(30) });
            return g;
        });
        Assert.True(GridRowSelection.IsSelectionColumn(grid.Columns[0]));

        // Select all takes only the rows the filter shows, so beta's port 22 is left out.
        app.Run(() => { GridCommands.SelectAll(grid); return grid; });
        Assert.Equal([443, 80], chosen.Cast<Finding>().Select(f => f.Port).Order().Reverse());

        // One row is removed, and inverting over the shown rows then selects only that row, so one
        // item is selected in the grid and in the bound list.
        app.Run(() => { chosen.RemoveAt(0); GridCommands.InvertSelection(grid); return grid; });
        Assert.Single(GridCommands.GetSelectedRows<Finding>(grid));
        Assert.Single(chosen);

        // Clearing the bound list clears the grid's selection, the other direction of the sync.
        app.Run(() => { chosen.Clear(); return grid; });
        Assert.Empty(grid.SelectedItems);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void Suspend_flags_stop_restoring_and_saving(bool suspendRestore, bool suspendAutoSave)
    {
        var key = "GridKitTests.Suspend." + Guid.NewGuid().ToString("N");
        // Seeds a state naming only Host at width 321. A restore then sets that width, and an
        // autosave rewrites the state with all three columns.
        GridPersistence.Store.SaveAsync(key, "__auto__", new VelriLio.Maui.DataGridKit.Models.GridState
        {
            Columns = { new() { Key = "Host", Width = 321 } }
        }).GetAwaiter().GetResult();
        // Static flags shared by every grid, reset in finally so other tests still restore and
        // save.
        GridPersistence.SuspendRestore = suspendRestore;
        GridPersistence.SuspendAutoSave = suspendAutoSave;
        try
        {
            var grid = app.Run(() => NewGrid(key));
            Show(grid);
            // Waits for any restore, then changes a width and waits for any autosave.
            Thread.Sleep(2000);
            app.Run(() => grid.Columns[1].Width = 99);
            Thread.Sleep(1500);

            // -1 is the column width when nothing sets it; a restore would set 321.
            Assert.Equal(suspendRestore ? -1 : 321, grid.Columns[0].Width);
            var saved = GridPersistence.Store.LoadAsync(key, "__auto__").GetAwaiter().GetResult()!;
            Assert.Equal(suspendAutoSave ? 1 : 3, saved.Columns.Count);
        }
        finally
        {
            GridPersistence.SuspendRestore = false;
            GridPersistence.SuspendAutoSave = false;
        }
    }

    [Fact]
    public void Dialog_overlay_opens_at_its_remembered_size_and_its_close_button_runs_the_close_command()
    {
        var closed = 0;
        var overlay = app.Run(() =>
        {
            // The stored width overrides the 700 default. Height has nothing stored, so it keeps
            // 400, and both sizes are above their minimums.
            Preferences.Default.Set("dgk.dialog.GridKitTests.Dialog.width", 500d);
            var o = new VelriLio.Maui.DataGridKit.Controls.DialogOverlay
            {
                Title = "Bulk update", SizeKey = "GridKitTests.Dialog", DefaultWidth = 700, DefaultHeight = 400,
                MinDialogWidth = 300, MinDialogHeight = 200, CloseCommand = new Command(() => closed++), DialogContent = new Label { Text = "body" }
            };
            ((FlyoutPage)app.Host.Window.Page!).Detail = new ContentPage { Content = new Grid { Children = { o } } };
            o.IsOpen = true;
            return o;
        });

        var box = app.Run(() => Screen.Walk(overlay).OfType<Border>().First());
        // The first Border inside the overlay is the dialog box that carries the size.
        Assert.Equal((500, 400), (box.WidthRequest, box.HeightRequest));
        // The close button runs CloseCommand once.
        app.Run(() => Screen.Execute(app.Host, "tap DialogClose"));
        Assert.Equal(1, closed);
    }

    [Fact]
    public void Column_sizing_and_cell_tooltips_reach_columns_added_after_them()
    {
        var grid = app.Run(() =>
        {
            var g = new RadDataGrid { ItemsSource = Rows };
            // Both settings are made before any column exists and still reach columns added later.
            VelriLio.Maui.DataGridKit.Behaviors.GridColumnSizing.SetDefaultWidth(g, 200);
            VelriLio.Maui.DataGridKit.ToolTips.GridCellToolTips.SetColumns(g, "host, Note");
            g.Columns.Add(new DataGridTextColumn { PropertyName = "Note", HeaderText = "Note" });
            g.Columns.Add(new DataGridNumericalColumn { PropertyName = "Port", HeaderText = "Port", Width = 80 });
            return g;
        });

        // Note takes the default 200, while Port keeps its explicit 80.
        Assert.Equal([200, 80], grid.Columns.Select(c => c.Width));
        // Tooltips come from a cell template set on listed columns. Note is listed, so its cell
        // shows the row's note as its tooltip; Port is not listed and gets no template.
        var cell = app.Run(() => (Label)grid.Columns[0].CellContentTemplate!.CreateContent());
        app.Run(() => cell.BindingContext = Rows[0]);
        Assert.Equal("tls, weak", ToolTipProperties.GetText(cell));
        Assert.Null(grid.Columns[1].CellContentTemplate);
    }
}
