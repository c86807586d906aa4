/*
 * Builds the data template for rows of the EPSS breakdown table, one seven-column grid per bound
 * item. The severity label binds both its text and its text color to the item's Severity, with the
 * color mapped through a converter found by FindSeverityConverter. The remaining six cells come
 * from CreateCountLabel, which right-aligns a bound count and colors it from a theme resource key.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using NorleRia.Helpers;
using NorleRia.Services;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Xaml;

namespace NorleRia.Views
{
    public partial class DashboardResources : ResourceDictionary
    {
        // Row template for the EPSS breakdown table: one severity per row, counts per score band.
        private DataTemplate CreateEpssRowTemplate()
        {
            return new DataTemplate(() =>
            {
                // The first column is a fixed 110 units wide and the last is 64. The five star
                // columns in between split the remaining width equally.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(new GridLength(110)),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(new GridLength(64))),
                    ColumnSpacing = 2,
                    Padding = new Thickness(0, 3)
                };

                var severity = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center
                };
                severity.SetBinding(Label.TextProperty, new Binding(nameof(EpssRow.Severity)));
                // When no converter is found, FindSeverityConverter returns null and this binding
                // runs without a converter.
                severity.SetBinding(Label.TextColorProperty,
                    new Binding(nameof(EpssRow.Severity), converter: FindSeverityConverter()));
                grid.Add(severity, 0);

                grid.Add(CreateCountLabel(nameof(EpssRow.Under1), "RadOnSurfaceColor", false), 1);
                grid.Add(CreateCountLabel(nameof(EpssRow.Under10), "RadOnSurfaceColor", false), 2);
                grid.Add(CreateCountLabel(nameof(EpssRow.Under50), "RadOnSurfaceColor", false), 3);
                // The Over50 band gets the error color and bold text. Total in the last column is
                // also bold.
                grid.Add(CreateCountLabel(nameof(EpssRow.Over50), "RadErrorOnSurfaceColor", true), 4);
                grid.Add(CreateCountLabel(nameof(EpssRow.NoScore), "RadOnSurfaceLowColor", false), 5);
                grid.Add(CreateCountLabel(nameof(EpssRow.Total), "RadOnSurfaceColor", true), 6);

                return grid;
            });
        }

        private IValueConverter FindSeverityConverter()
        {
            // An entry in this dictionary takes precedence over one in the application resources.
            // The `as` cast yields null when the entry is not an IValueConverter.
            if (TryGetValue("SeverityToColorConverter", out var local))
                return local as IValueConverter;

            object shared = null;
            // With no current application, shared stays null and the method returns null.
            Application.Current?.Resources.TryGetValue("SeverityToColorConverter", out shared);
            return shared as IValueConverter;
        }

        private static Label CreateCountLabel(string path, string colorKey, bool bold)
        {
            var label = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.End
            };
            if (bold)
                label.FontAttributes = FontAttributes.Bold;
            label.SetBinding(Label.TextProperty, new Binding(path));
            // Because this is a dynamic resource, the color updates whenever the resource under
            // colorKey is replaced, such as on a theme switch.
            label.SetDynamicResource(Label.TextColorProperty, colorKey);
            return label;
        }
    }
}
