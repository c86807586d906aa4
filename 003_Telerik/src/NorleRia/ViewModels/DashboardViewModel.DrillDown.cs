/*
 * Handles a tap on a dashboard card. Four keys send the user to another tab or page. Every other
 * key opens a drill-down dialog: the rows are built into a DataTable on a background thread, one
 * build at a time behind a gate. A generation counter drops results from a tap that a later tap
 * has replaced. Then the title, description, export file names and export metadata are set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelriLio.Maui.Baseline.Models;
using NorleRia.Helpers;
using NorleRia.Messages;
namespace NorleRia.ViewModels;

public partial class DashboardViewModel : BaseViewModel
{
    private sealed partial class PluginNameLookup
    {
        internal string NameFor(string id)
        {
            // Returns null when no plugin map is loaded or the id is missing; otherwise returns
            // the tuple's second element, the name.
            if (plugins == null || !plugins.TryGetValue(id, out var p)) return null;
            return p.Item2;
        }
    }

    [RelayCommand]
    public async Task OpenCardAsync(string key)
    {
        // A null or empty key does nothing.
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        // These four keys redirect elsewhere and never touch the drill-down state.
        switch (key)
        {
            case "Iavm":
                DashboardTabRequested?.Invoke("IAVM Summary");
                return;
            case "Violations":
                DashboardTabRequested?.Invoke("Scan Information");
                return;
            case "SoftwareList":
                WeakReferenceMessenger.Default.Send(new NavigateToPageMessage("Software", "Software List"));
                return;
            case "PortsList":
                WeakReferenceMessenger.Default.Send(new NavigateToPageMessage("Ports", "Ports List"));
                return;
        }

        // Drill-down is generation-checked like RefreshRemediationAsync.
        int generation = ++_drillDownGeneration;
        // The counting mode, severity source, label and history are read before the await, so the
        // background build uses the values from the moment of the tap.
        bool unique = CountByUniquePlugin;
        bool dod = _coordinator.Settings.UseDodSeverity;
        string label = CardLabel(key);
        // Clearing the view first stops the previous card's rows from showing under the new title
        // while the rebuild runs.
        DrillDownView = null;
        DrillDownTitle = label;
        DrillDownDetail = "Gathering the rows...";
        // DrillDownOpening fires only when the dialog goes from closed to open, not when a new
        // card replaces one already shown.
        if (!IsDrillDownOpen)
        {
            DrillDownOpening?.Invoke();
        }

        IsDrillDownOpen = true;
        var history = _history.Result;
        // The plugin severity/name map is built only for Overdue and MedianFix. It is null for
        // every other key and when no history is loaded.
        Dictionary<string, (string Severity, string Name)> plugins = (key == "Overdue" || key == "MedianFix")
            ? _history.History?.Plugins.ToDictionary((KeyValuePair<string, RecordedPlugin> kv) => kv.Key, (KeyValuePair<string, RecordedPlugin> kv) => (Severity: kv.Value.Severity, Name: kv.Value.Name))
            : null;
        var deadlines = _coordinator.Settings.PoamAging;

        DataTable table;
        string noun;
        // The gate lets one table build run at a time; the finally block releases it even if the
        // build throws.
        await _gate.WaitAsync();
        try
        {
            (table, noun) = await Task.Run(() => BuildDrillDownTable(key, unique, dod, history, plugins, deadlines));
        }
        finally
        {
            _gate.Release();
        }

        // If the card was superseded while this rebuild ran, its own call owns the dialog now.
        if (generation != _drillDownGeneration || !IsDrillDownOpen)
        {
            return;
        }

        string description = CardDescription(key, label, dod);
        // counting stays null when the key has no finding filter, meaning the Unique-plugins
        // switch does not change this card.
        string counting = DashboardDrillDown.FindingFilter(key, dod) == null
            ? null
            : unique
                ? "Each plugin once (Unique plugins). Affected Hosts says how many hosts have it."
                : "Every occurrence: one row per host and plugin. Switch to Unique plugins to list each plugin once.";
        DrillDownTitle = $"{label}: {table.Rows.Count:N0} {noun}";
        DrillDownDetail = counting == null ? description : description + " " + counting;

        // Characters other than letters and digits become dashes, then dashes are trimmed and
        // collapsed. For example, "Median Fix (days)" gives "median-fix--days-", then
        // "median-fix--days", then "median-fix-days".
        string slug = new string(label.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray()).Trim('-');
        while (slug.Contains("--"))
        {
            slug = slug.Replace("--", "-");
        }

        DrillDownExcelName = "dashboard-" + slug + ".xlsx";
        DrillDownCsvName = "dashboard-" + slug + ".csv";
        DrillDownExportInfo = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("Dashboard card", label),
            new KeyValuePair<string, string>("Rows", $"{table.Rows.Count:N0} {noun}"),
            new KeyValuePair<string, string>("What it lists", description),
            new KeyValuePair<string, string>("Counting", counting == null ? "Not affected by the counting mode" : unique ? "Unique plugins" : "Every occurrence"),
            new KeyValuePair<string, string>("Severity source", dod ? "Calculated" : "Nessus"),
            new KeyValuePair<string, string>("Exported", DateTime.Now.ToString("yyyy-MM-dd HH:mm")),
        };
        // The view is assigned last, so the rows appear only after the title and details are
        // final.
        DrillDownView = table.DefaultView;
    }
}
