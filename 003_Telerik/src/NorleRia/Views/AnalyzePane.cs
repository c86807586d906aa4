/*
 * Builds in code a grid cell template: a bordered severity chip whose background, border and text
 * colours come from one shared converter resource, with the row's severity value as its text.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

public partial class AnalyzePane : ContentView
{
    private sealed partial class vs
    {
        // Severity chip: a rounded badge whose colours and text follow the row's "STIG Severity" value.
        internal object LoadDataTemplate()
        {
            // A missing resource, or one that is not an IValueConverter, leaves this null, so the
            // bindings below run without a converter.
            var severityConverter = FindResource("SeverityToColorConverter") as IValueConverter;

            var chip = new RadBorder
            {
                Padding = new Thickness(8, 3),
                CornerRadius = new Thickness(4),
                BorderThickness = new Thickness(1),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 2),
            };
            // One converter serves three colours; the parameter "bg" or "border" picks which, and
            // the text-colour binding passes none.
            chip.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("[STIG Severity]", converter: severityConverter, converterParameter: "bg"));
            chip.SetBinding(RadBorder.BorderColorProperty,
                new Binding("[STIG Severity]", converter: severityConverter, converterParameter: "border"));

            var label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap,
            };
            // The bracketed path binds through an indexer, so each row context must expose a
            // string-keyed indexer.
            label.SetBinding(Label.TextProperty, new Binding("[STIG Severity]"));
            label.SetBinding(Label.TextColorProperty,
                new Binding("[STIG Severity]", converter: severityConverter));

            chip.Content = label;
            return chip;
        }

        /// <summary>
        /// Yields null when no application is running or the key is absent.
        /// </summary>
        private static object? FindResource(string key) =>
            Application.Current?.Resources.TryGetValue(key, out var value) == true ? value : null;
    }
}
