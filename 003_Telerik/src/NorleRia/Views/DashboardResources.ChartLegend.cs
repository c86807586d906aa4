/*
 * Builds in code the view for one chart legend row: a three-column grid holding a rounded color
 * swatch, the item's Label text and its bold Value. The swatch color comes from Label through the
 * severity converter in this dictionary.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using NorleRia.Helpers;

namespace NorleRia.Views;

/// <summary>
/// ResourceDictionary containing DataTemplates and styles for Dashboard charts.
/// </summary>
public partial class DashboardResources : ResourceDictionary
{
    /// <summary>
    /// Builds a new grid on each call, so every legend row gets its own elements.
    /// </summary>
    private object LoadChartSegmentLegendItem()
    {
        // The 14-wide first column fits the 12-wide swatch, the star column lets the label fill
        // the space, and the auto column keeps the value at the right edge.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(14)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 7,
            Padding = new Thickness(0, 2)
        };

        var swatch = new Border
        {
            WidthRequest = 12,
            HeightRequest = 12,
            StrokeThickness = 0,
            VerticalOptions = LayoutOptions.Center,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(3) }
        };
        Grid.SetColumn(swatch, 0);
        // The indexer lookup and cast run now, so this dictionary must already hold an
        // IValueConverter under that key, or this throws.
        swatch.SetBinding(
            VisualElement.BackgroundColorProperty,
            new Binding(nameof(ChartSegment.Label), converter: (IValueConverter)this["SeverityToColorConverter"]));
        grid.Children.Add(swatch);

        var labelText = new Label
        {
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(labelText, 1);
        labelText.SetBinding(Label.TextProperty, new Binding(nameof(ChartSegment.Label)));
        // A dynamic resource lets the text color follow theme changes while the app runs.
        labelText.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        grid.Children.Add(labelText);

        var valueText = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(valueText, 2);
        valueText.SetBinding(Label.TextProperty, new Binding(nameof(ChartSegment.Value)));
        valueText.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        grid.Children.Add(valueText);

        return grid;
    }
}
