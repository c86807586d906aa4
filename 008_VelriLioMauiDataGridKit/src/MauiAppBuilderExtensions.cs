using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Handlers;
using Telerik.Maui.Controls;
using VelriLio.Maui.DataGridKit.Stores;

namespace VelriLio.Maui.DataGridKit;

/// <summary>
/// Options for configuring the DataGridKit at startup.
/// </summary>
public sealed class DataGridKitOptions
{
    /// <summary>
    /// The storage backend for grid layout profiles.
    /// If <c>null</c> (default), <see cref="JsonFileGridStateStore"/> is used.
    /// </summary>
    public IGridStateStore? Store { get; set; }

    /// <summary>
    /// Override the Excel export handler with a custom implementation.
    /// Signature: <c>(grid, filePath, cancellationToken) => Task</c>.
    /// If <c>null</c> (default), the handler is left unchanged.
    /// </summary>
    public Func<RadDataGrid, string, CancellationToken, Task>? ExportToExcel { get; set; }

    /// <summary>
    /// Override the CSV export handler with a custom implementation.
    /// Signature: <c>(grid, filePath, cancellationToken) => Task</c>.
    /// If <c>null</c> (default), the handler is left unchanged.
    /// </summary>
    public Func<RadDataGrid, string, CancellationToken, Task>? ExportToCsv { get; set; }

    /// <summary>
    /// Opt in to the default Excel exporter (<see cref="Commands.TelerikSpreadProcessingExporter"/>).
    /// </summary>
    public DataGridKitOptions UseDefaultExcelExporter()
    {
        // Fluent setter: a later assignment to ExportToExcel, or a later call, replaces this
        // handler.
        ExportToExcel = Commands.TelerikSpreadProcessingExporter.RunAsync;
        return this;
    }

    /// <summary>
    /// Opt in to the default CSV exporter (<see cref="Commands.CsvExporter"/>).
    /// </summary>
    public DataGridKitOptions UseDefaultCsvExporter()
    {
        ExportToCsv = Commands.CsvExporter.RunAsync;
        return this;
    }

    /// <summary>
    /// When <c>true</c>, every DataGrid created afterwards will automatically
    /// get a <see cref="Behaviors.GridHeaderPins"/> header. Set to <c>false</c> if you
    /// want to declare the header explicitly in XAML instead.
    /// Defaults to <c>true</c>.
    /// </summary>
    public bool HeaderPins { get; set; } = true;
}

/// <summary>
/// Configures grid layout persistence (<see cref="GridPersistence"/>) and
/// (optionally) self-wires headers on every grid.
/// Call once from <c>MauiProgram.CreateMauiApp()</c>. The default store is
/// <see cref="JsonFileGridStateStore"/>:
///
/// <code>
/// builder.UseMelvitorDataGridKit();
/// // or, with options:
/// builder.UseMelvitorDataGridKit(opts => opts.HeaderPins = false);
/// </code>
/// </summary>
public static class MauiAppBuilderExtensions
{
    /// <summary>
    /// Static and process-wide: the mapping is appended once, even if the builder extension is
    /// called several times.
    /// </summary>
    private static bool _headerPinsHooked;
    public static MauiAppBuilder UseMelvitorDataGridKit(this MauiAppBuilder builder)
        => builder.UseMelvitorDataGridKit(new DataGridKitOptions());

    /// <summary>
    /// Overload that accepts an <see cref="DataGridKitOptions"/> configuration delegate.
    /// </summary>
    public static MauiAppBuilder UseMelvitorDataGridKit(this MauiAppBuilder builder, Action<DataGridKitOptions> configure)
    {
        if (configure is null) throw new ArgumentNullException(nameof(configure));
        var opts = new DataGridKitOptions();
        configure(opts);
        return builder.UseMelvitorDataGridKit(opts);
    }

    private static void HookHeaderPins()
    {
        if (_headerPinsHooked) return;
        _headerPinsHooked = true;
        // The mapping runs for every view handler that maps, and only RadDataGrid instances are
        // passed on to AutoAttach.
        ViewHandler.ViewMapper.AppendToMapping("MelvitorDataGridKit.HeaderPins", (_, view) =>
        {
            if (view is RadDataGrid grid) Behaviors.GridHeaderPins.AutoAttach(grid);
        });
    }

    private static MauiAppBuilder UseMelvitorDataGridKit(this MauiAppBuilder builder, DataGridKitOptions opts)
    {
        // The store is set globally; calling this again replaces the store for every tracker that
        // reads GridPersistence afterwards.
        var store = opts.Store ?? new JsonFileGridStateStore(null);
        GridPersistence.UseStore(store);

        // Once hooked, turning HeaderPins off in a later call does not remove the mapping; it only
        // clears EnabledByDefault.
        if (opts.HeaderPins)
            HookHeaderPins();
        else
            Behaviors.GridHeaderPins.EnabledByDefault = false;

        // A null option keeps whatever handler GridCommands already has instead of clearing it.
        if (opts.ExportToExcel is not null)
            Commands.GridCommands.ExportHandler = opts.ExportToExcel;

        if (opts.ExportToCsv is not null)
            Commands.GridCommands.CsvExportHandler = opts.ExportToCsv;

        return builder;
    }

    /// <summary>
    /// Legacy overload. Use <see cref="UseMelvitorDataGridKit(MauiAppBuilder)"/> instead.
    /// </summary>
    [Obsolete("Use UseMelvitorDataGridKit() instead. This alias will be removed in a future version.")]
    public static MauiAppBuilder UseMelvitorGridPersistence(this MauiAppBuilder builder)
        => builder.UseMelvitorDataGridKit();
}
