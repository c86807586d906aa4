/*
 * Builds the DataTemplate for one row of the aging table as a Grid of ten columns: a fixed-width
 * severity label, eight equal-width count columns and a fixed-width total column. The severity
 * text colour comes from a converter looked up by key, while the count labels take their colour
 * from a dynamic resource.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using NorleRia.Helpers;

namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary
{
    /// <summary>Row template of the aging table: severity, one count per age bucket and the total.</summary>
    private DataTemplate CreateAgingRowTemplate() => new(() =>
    {
        // Column 0 is 110 wide, columns 1 to 8 share the remaining width equally, and column 9 is
        // 64 wide; the column indices passed to AddCount below must match this layout.
        var columns = new ColumnDefinitionCollection { new ColumnDefinition(new GridLength(110)) };
        for (var i = 0; i < 8; i++)
            columns.Add(new ColumnDefinition(GridLength.Star));
        columns.Add(new ColumnDefinition(new GridLength(64)));

        var grid = new Grid
        {
            ColumnDefinitions = columns,
            ColumnSpacing = 2,
            Padding = new Thickness(0, 3)
        };

        var severity = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        severity.SetBinding(Label.TextProperty, new Binding(nameof(AgingRow.Severity)));
        // FindConverter may return null, in which case this binding has no converter.
        severity.SetBinding(Label.TextColorProperty,
            new Binding(nameof(AgingRow.Severity), converter: FindConverter("SeverityToColorConverter")));
        grid.Add(severity, 0);

        AddCount(grid, 1, nameof(AgingRow.Days7));
        AddCount(grid, 2, nameof(AgingRow.Days14));
        AddCount(grid, 3, nameof(AgingRow.Days21));
        AddCount(grid, 4, nameof(AgingRow.Days30));
        AddCount(grid, 5, nameof(AgingRow.Days60));
        AddCount(grid, 6, nameof(AgingRow.Days90));
        AddCount(grid, 7, nameof(AgingRow.Days180));
        AddCount(grid, 8, nameof(AgingRow.DaysOver));
        AddCount(grid, 9, nameof(AgingRow.Total), bold: true);

        return grid;
    });

    /// <summary>Add a right-aligned count label bound to the given property.</summary>
    private static void AddCount(Grid grid, int column, string path, bool bold = false)
    {
        var label = new Label
        {
            FontSize = 12,
            HorizontalTextAlignment = TextAlignment.End
        };
        if (bold)
            label.FontAttributes = FontAttributes.Bold;

        label.SetBinding(Label.TextProperty, new Binding(path));
        // A dynamic resource keeps the colour updated when the resource behind the key is
        // replaced, for example on a theme change.
        label.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        grid.Add(label, column);
    }

    /// <summary>Resolve a converter from this dictionary or the application resources.</summary>
    private IValueConverter? FindConverter(string key)
    {
        // The local dictionary is checked first, so a local key shadows an application key; a
        // value that is found but is not an IValueConverter also yields null.
        if (TryGetValue(key, out var value) || Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value as IValueConverter;
        return null;
    }
}
