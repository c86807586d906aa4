/*
 * Builds a resource dictionary holding a row template for a top-findings list, where each row
 * shows a rank, a severity swatch, a name with its plugin id, and a host count. The constructor
 * registers the template under a string key and then calls AddTemplates.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary
{
    public DashboardResources()
    {
        // The factory runs once for each row the template realizes, so every row gets its own grid
        // and labels bound to that row's data item.
        var rowTemplate = new DataTemplate(() =>
        {
            // The rank and swatch columns have fixed widths and the host count sizes to its text,
            // so the star column takes the leftover width and long names truncate there.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(24),
                    new ColumnDefinition(14),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                },
                ColumnSpacing = 8,
                Padding = new Thickness(0, 5),
            };
            var rank = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetColumn(rank, 0);
            rank.SetBinding(Label.TextProperty, new Binding("Rank"));
            // A dynamic resource lets the text color follow later changes to that resource key
            // without the rows being rebuilt.
            rank.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
            grid.Children.Add(rank);
            var swatch = new Border
            {
                WidthRequest = 11,
                HeightRequest = 11,
                StrokeThickness = 0,
                VerticalOptions = LayoutOptions.Center,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 6 },
            };
            Grid.SetColumn(swatch, 1);
            // The lookup happens each time a row is created rather than once in the constructor,
            // and it needs Application.Current to exist and the key to be present in its
            // resources.
            var severityConverter = (IValueConverter)Application.Current!.Resources["SeverityToColorConverter"];
            swatch.SetBinding(Border.BackgroundColorProperty, new Binding("Severity", converter: severityConverter));
            grid.Children.Add(swatch);
            var stack = new VerticalStackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(stack, 2);
            var name = new Label { FontSize = 12, LineBreakMode = LineBreakMode.TailTruncation };
            name.SetBinding(Label.TextProperty, new Binding("Name"));
            name.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
            stack.Children.Add(name);
            var pluginId = new Label { FontSize = 10 };
            // A PluginId of 19506 displays as "Plugin 19506".
            pluginId.SetBinding(Label.TextProperty, new Binding("PluginId", stringFormat: "Plugin {0}"));
            pluginId.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
            stack.Children.Add(pluginId);
            grid.Children.Add(stack);
            var hosts = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(hosts, 3);
            // A Hosts value of 3 displays as "3 hosts".
            hosts.SetBinding(Label.TextProperty, new Binding("Hosts", stringFormat: "{0} hosts"));
            hosts.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
            grid.Children.Add(hosts);
            return grid;
        });
        Add("DashboardTopFindingsRowTemplate", rowTemplate);
        AddTemplates();
    }
}
