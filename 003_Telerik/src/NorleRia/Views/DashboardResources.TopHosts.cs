/*
 * Supplies the top-hosts row template; the factory lambda runs once per displayed item, building a
 * fresh grid whose labels bind by property name to that item as binding context.
 */
using NorleRia.Helpers;

namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary
{
    /// <summary>
    /// Row template for the top-hosts list: rank, host name, detail line and
    /// the critical / high finding counts of a <see cref="TopHost"/>.
    /// </summary>
    private static DataTemplate CreateTopHostTemplate() => new(() =>
    {
        // Only the host column is star-sized, so it takes the leftover width while the rank and
        // count columns shrink to their text.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        var rank = new Label();
        rank.SetBinding(Label.TextProperty, nameof(TopHost.Rank));
        grid.Add(rank, 0, 0);

        var host = new Label();
        host.SetBinding(Label.TextProperty, nameof(TopHost.Host));
        grid.Add(host, 1, 0);

        var detail = new Label();
        detail.SetBinding(Label.TextProperty, nameof(TopHost.Detail));
        // Grid.Add takes column before row, so the detail line sits under the host name in column
        // 1, row 1.
        grid.Add(detail, 1, 1);

        var critical = new Label();
        critical.SetBinding(Label.TextProperty, nameof(TopHost.Critical));
        // The counts fill row 0 only, leaving row 1 of columns 2 and 3 empty.
        grid.Add(critical, 2, 0);

        var high = new Label();
        high.SetBinding(Label.TextProperty, nameof(TopHost.High));
        grid.Add(high, 3, 0);

        return grid;
    });
}
