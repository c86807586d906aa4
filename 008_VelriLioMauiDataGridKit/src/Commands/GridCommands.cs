using Microsoft.Maui.ApplicationModel;
using System.Threading;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Maui.DataGridKit.Selection;

namespace VelriLio.Maui.DataGridKit.Commands
{
    /// <summary>
    /// Class containing common RadDataGrid commands that can be used in MVVM data templates when specifying commands to be associated with controls as part of the DataTemplate.
    /// </summary>
    public static class GridCommands
    {
        /// <summary>
        /// Registers an export handler that the host app supplies at startup, so this library
        /// needs no direct dependency on the concrete exporter while still wiring it to
        /// GridCommands.ExportToExcelAsync.
        /// </summary>
        public static Func<RadDataGrid, string, CancellationToken, Task>? ExportHandler { get; set; }


        /// <summary>
        /// Removes all filter descriptors from the grid and runs the default filter command
        /// for each column, so every column's filter state is reset in one call.
        /// </summary>
        public static void ClearFilters(RadDataGrid grid)
        {
            // Checked before any thread switch so the exception reaches the caller instead of
            // being raised later on the main thread.
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));

            void Apply()
            {
                // Descriptors are cleared first, then each column's filter command runs, so every
                // column's filter state is reset along with them.
                grid.FilterDescriptors.Clear();
                foreach (var col in grid.Columns)
                {
                    var ctx = grid.CreateFilterTapContext(col);
                    // Command id 16 is passed as a raw cast to DataGridCommandId; it must stay in
                    // step with the Telerik enum.
                    grid.CommandService.ExecuteDefaultCommand((DataGridCommandId)16, ctx);
                }
            }

            // Grid changes must run on the main thread.
            if (MainThread.IsMainThread)
                Apply();
            else
                MainThread.BeginInvokeOnMainThread(Apply);
        }


        /// <summary>
        /// Restores the grid's layout to its default state by delegating to
        /// <c>GridPersistenceManager.ResetToDefaultsAsync</c>.
        /// </summary>
        public static Task ResetGridAsync(RadDataGrid grid, CancellationToken ct = default)
        {
            // Layout reset is delegated entirely to GridPersistenceManager, which also receives
            // the cancellation token.
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));

            return GridPersistenceManager.ResetToDefaultsAsync(grid, ct);
        }


        /// <summary>
        /// Exports grid contents to a file (typically .xlsx). The actual exporter is injected by
        /// the app via <see cref="ExportHandler"/> rather than referenced directly here.
        /// </summary>
        public static Task ExportToExcelAsync(
            RadDataGrid grid,
            string suggestedFileName,
            CancellationToken ct = default)
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));
            // Unlike the CSV exporter, a blank file name is rejected here rather than replaced
            // with a default.
            if (string.IsNullOrWhiteSpace(suggestedFileName))
                throw new ArgumentException("suggestedFileName is required.", nameof(suggestedFileName));

            // The handler is supplied at startup by the host app. Fail loudly if it wasn't registered.
            if (ExportHandler is null)
                throw new InvalidOperationException(
                    $"{nameof(GridCommands)}.{nameof(ExportHandler)} is not registered. " +
                    $"Set it in MauiProgram (or via builder.UseMelvitorDataGridKit(...)) " +
                    $"before calling {nameof(ExportToExcelAsync)}.");

            // The handler's returned task is passed straight back, so its exceptions and
            // cancellation reach the caller unchanged.
            return ExportHandler(grid, suggestedFileName, ct);
        }


        /// <summary>
        /// Opens a column-visibility chooser popup with a "Show All" action.
        /// </summary>
        public static Task ShowColumnChooserAsync(RadDataGrid grid, string title = "Column Chooser")
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));

            // The chooser is bound to this grid before the popup opens, so "Show All" acts on that
            // grid's columns.
            var chooser = new Controls.ColumnChooser { AssociatedDataGrid = grid };
            return ChooserPopup.ShowAsync(
                chooser,
                grid,
                title,
                new Controls.ChooserPopupAction("Show All", chooser.ShowAll));
        }

        /// <summary>
        /// Opens a per-column freeze/unfreeze popup using the library's own
        /// <see cref="Controls.FreezeColumnChooser"/>, with an "Unfreeze All" action.
        /// </summary>
        public static Task ShowFreezeColumnsAsync(RadDataGrid grid, string title = "Freeze Columns")
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));

            // "Unfreeze All" is bound to this chooser instance, which acts on the grid set in
            // AssociatedDataGrid.
            var chooser = new Controls.FreezeColumnChooser { AssociatedDataGrid = grid };
            return ChooserPopup.ShowAsync(
                chooser,
                grid,
                title,
                new Controls.ChooserPopupAction("Unfreeze All", chooser.UnfreezeAll));
        }
        /// <summary>
        /// Set by the host app at startup, for example to CsvExporter.RunAsync; ExportToCsvAsync
        /// throws while this is null.
        /// </summary>
        public static Func<RadDataGrid, string, CancellationToken, Task>? CsvExportHandler { get; set; }

        /// <summary>
        /// Exports grid contents to a CSV file. The exporter is injected
        /// by the app through <see cref="CsvExportHandler"/>.
        /// </summary>
        public static Task ExportToCsvAsync(RadDataGrid grid, string suggestedFileName, CancellationToken ct = default)
        {
            if (grid == null) throw new ArgumentNullException(nameof(grid));
            if (string.IsNullOrWhiteSpace(suggestedFileName))
                throw new ArgumentException("suggestedFileName is required.", nameof(suggestedFileName));

            // Read only when export is requested, so the handler can be registered any time before
            // the first export.
            if (CsvExportHandler is null)
                throw new InvalidOperationException(
                    $"{nameof(GridCommands)}.{nameof(CsvExportHandler)} is not registered. " +
                    $"Set it in MauiProgram (or via builder.UseMelvitorDataGridKit(...)) " +
                    $"before calling {nameof(ExportToCsvAsync)}.");

            // The file name passed on is already known to be non-blank, so any ".csv" handling is
            // left to the handler.
            return CsvExportHandler(grid, suggestedFileName, ct);
        }


        /// <summary>
        /// Opens the layout manager popup, mirroring <see cref="ShowColumnChooserAsync"/> /
        /// <see cref="ShowFreezeColumnsAsync"/>.
        /// </summary>
        public static Task ShowLayoutManagerAsync(RadDataGrid grid, string title = "Manage Layouts")
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));

            var manager = new Controls.LayoutManagerChooser { AssociatedDataGrid = grid };
            // No extra action button is passed, unlike the column and freeze choosers.
            return ChooserPopup.ShowAsync(manager, grid, title);
        }


        // ------------------------------------------------------------------
        // Optional row-selection helpers
        // ------------------------------------------------------------------
        
        /// <summary>
        /// Selects every row currently visible in the grid.
        /// </summary>
        public static void SelectAll(RadDataGrid grid)
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));
            // Null checks happen here; the actual selection work is done by GridRowSelection.
            GridRowSelection.SelectAll(grid);
        }

        /// <summary>Clears the current selection.</summary>
        public static void ClearSelection(RadDataGrid grid)
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));
            GridRowSelection.ClearSelection(grid);
        }

        /// <summary>
        /// Inverts the selection across every row currently visible in the grid.
        /// </summary>
        public static void InvertSelection(RadDataGrid grid)
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));
            GridRowSelection.InvertSelection(grid);
        }

        /// <summary>
        /// Returns the currently selected rows cast to <typeparamref name="T"/>.
        /// </summary>
        public static IReadOnlyList<T> GetSelectedRows<T>(RadDataGrid grid)
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));
            // The cast to T is done by GridRowSelection.
            return GridRowSelection.GetSelectedRows<T>(grid);
        }
    }
}
