/*
 * Builds one row for a TopFinding in code, as a single-row grid with five labels for rank,
 * severity, name, plugin id and hosts. Each label binds to its property on the row's binding
 * context, so values appear only once a TopFinding is that context.
 */
using Microsoft.Maui.Controls;
using NorleRia.Helpers;

namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary
{
    private static object CreateTopFindingRow()
    {
        // Only the name column is Star, so it takes whatever width the four Auto columns leave
        // after sizing to their text.
        var grid = new Grid
        {
            ColumnSpacing = 8,
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var rank = new Label();
        // The static lambda captures nothing and fixes TopFinding as the binding source type.
        rank.SetBinding(Label.TextProperty, static (TopFinding finding) => finding.Rank);
        grid.Add(rank, 0, 0);

        var severity = new Label();
        severity.SetBinding(Label.TextProperty, static (TopFinding finding) => finding.Severity);
        grid.Add(severity, 1, 0);

        var name = new Label();
        name.SetBinding(Label.TextProperty, static (TopFinding finding) => finding.Name);
        grid.Add(name, 2, 0);

        var pluginId = new Label();
        pluginId.SetBinding(Label.TextProperty, static (TopFinding finding) => finding.PluginId);
        grid.Add(pluginId, 3, 0);

        var hosts = new Label();
        hosts.SetBinding(Label.TextProperty, static (TopFinding finding) => finding.Hosts);
        // Every label sits in row 0; the column index gives left-to-right order.
        grid.Add(hosts, 4, 0);

        return grid;
    }
}
