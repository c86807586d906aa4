using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using System.Data;
using System.Text;
using Telerik.Maui.Controls;
using VelriLio.Maui.DataGridKit.Selection;

namespace VelriLio.Maui.DataGridKit.Commands
{
    /// <summary>
    /// Builds a UTF-8 CSV from the grid's visible, filtered rows and hands it to a file saver.
    /// </summary>
    public static class CsvExporter
    {
        /// <summary>
        /// Lets callers replace FileSaver.Default, for example in tests; when null the default
        /// saver is used.
        /// </summary>
        public static CommunityToolkit.Maui.Storage.IFileSaver? FileSaverOverride { get; set; }
        /// <summary>
        /// Exports the current state of the DataGrid to a CSV file using the grid's visible columns and filtered data view.
        /// </summary>
        /// <remarks>Only columns that are currently visible in the grid are included in the exported CSV file.The data exported is based on the grid's current filtered view and the column headers displayed in the
        /// grid.</remarks>
        /// <param name="grid">The RadDataGrid instance whose data will be exported to CSV. Must contain at least one visible column.</param>
        /// <param name="suggestedFileName">The suggested file name for the exported CSV file. If the value does not end with '.csv', the extension is
        /// appended automatically. Defaults to 'export.csv' if <paramref name="suggestedFileName"/> is null, empty, or consists only of whitespace.</param>
        /// <returns>A task that represents the asynchronous export operation.</returns>
        public static async Task RunAsync(RadDataGrid grid, string suggestedFileName, CancellationToken ct = default)
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));

            if (string.IsNullOrWhiteSpace(suggestedFileName))
                suggestedFileName = "export.csv";

            // Appends the extension case-insensitively, so "Report.CSV" is kept as is and "report"
            // becomes "report.csv".
            if (!suggestedFileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                suggestedFileName += ".csv";

            // Build entirely off-thread, buffering everything into a MemoryStream.
            var csvStream = await Task.Run(() => BuildCsv(grid, ct), ct).ConfigureAwait(false);
            // Stops before the save dialog opens if cancellation arrived while the CSV was being
            // built.
            ct.ThrowIfCancellationRequested();

            var saver = FileSaverOverride ?? FileSaver.Default;
            // The save dialog is shown on the main thread, since platform pickers need it.
            var result = await MainThread.InvokeOnMainThreadAsync(() =>
                saver.SaveAsync(string.Empty, suggestedFileName, csvStream, ct))
                .ConfigureAwait(false);
            // A failed save is surfaced to the caller through its exception; a cancelled one
            // returns normally.
            if (result.Exception is { } error and not OperationCanceledException)
                throw error;
        }

        /// <remarks>
        /// Reads rows from the grid's effective data view, so active filters are honoured.
        /// Falls back to the leaf items of the raw ItemsSource when no data view is available.
        /// </remarks>
        private static MemoryStream BuildCsv(RadDataGrid grid, CancellationToken ct)
        {
            // A visible column is exported only when it has either a header text or a property
            // name; columns with neither are dropped from header and rows alike.
            var cols = grid.Columns.Where(c => c.IsVisible &&
                (!string.IsNullOrWhiteSpace(c.HeaderText) || !string.IsNullOrWhiteSpace(GridCellReader.GetPropertyName(c)))).ToList();

            var sb = new StringBuilder();

            // The header falls back to the property name when the header text is blank.
            sb.AppendLine(string.Join(",", cols.Select(c =>
                Escape(string.IsNullOrWhiteSpace(c.HeaderText)
                    ? GridCellReader.GetPropertyName(c) ?? string.Empty
                    : c.HeaderText))));

            // Prefers the filtered data view; when it yields null, the raw ItemsSource is
            // flattened instead, so filters are not applied on that path.
            var items = GridDataViewReader.TryGetDataViewLeaves(grid)
                        ?? GridDataViewReader.EnumerateLeafItems(grid.ItemsSource as System.Collections.IEnumerable).ToList();
            foreach (var item in items)
            {
                ct.ThrowIfCancellationRequested();

                // A null item still produces an empty line, keeping the row count equal to the
                // item count.
                if (item is null) { sb.AppendLine(); continue; }

                var itemType = item.GetType();
                var values = new List<string>(cols.Count);
                foreach (var col in cols)
                {
                    var propName = GridCellReader.GetPropertyName(col);
                    // Columns without a property name, kept for their header, get an empty cell so
                    // every row has the same number of fields.
                    if (string.IsNullOrEmpty(propName)) { values.Add(string.Empty); continue; }
                    var val  = GridCellReader.GetCellValue(item, itemType, propName);
                    values.Add(Escape(FormatValue(val)));
                }
                sb.AppendLine(string.Join(",", values));
            }

            // The UTF-8 byte-order mark is prepended so spreadsheet tools detect the encoding.
            return new MemoryStream(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(sb.ToString())).ToArray());
        }

        /// <summary>
        /// Dates use the round-trip "o" format, for example 2024-01-05T10:30:00.0000000; other
        /// values use ToString, so numbers follow the current culture.
        /// </summary>
        private static string FormatValue(object? value) => value switch
        {
            null or DBNull => string.Empty,
            bool b => b.ToString(),                  // "True" / "False"
            DateTime dt => dt.ToString("o"),         // ISO 8601
            DateTimeOffset offset => offset.ToString("o"),
            Enum e => e.ToString(),
            _ => value.ToString() ?? string.Empty
        };

        private static string Escape(string value)
        {
            // A field is quoted only when it holds a comma, quote or line break; inner quotes are
            // doubled, so a"b becomes "a""b".
            if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
                return $"\"{value.Replace("\"", "\"\"")}\"";
            return value;
        }


    }
}
