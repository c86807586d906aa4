using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls;

namespace NorleRia.Views
{
    public partial class AnalyzePane : ContentView
    {
        private sealed partial class vr
        {
            internal object LoadDataTemplate()
            {
                var severityBorder = new RadBorder
                {
                    Padding = new Thickness(8, 3),
                    CornerRadius = new Thickness(4),
                    BorderThickness = new Thickness(1),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(8, 2),
                };
                severityBorder.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("[Nessus Severity]", converter: FindSeverityConverter(), converterParameter: "bg"));
                severityBorder.SetBinding(RadBorder.BorderColorProperty,
                    new Binding("[Nessus Severity]", converter: FindSeverityConverter(), converterParameter: "border"));

                var severityLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.NoWrap,
                };
                severityLabel.SetBinding(Label.TextProperty, new Binding("[Nessus Severity]"));
                severityLabel.SetBinding(Label.TextColorProperty,
                    new Binding("[Nessus Severity]", converter: FindSeverityConverter()));

                severityBorder.Content = severityLabel;
                return severityBorder;
            }

            private IValueConverter FindSeverityConverter()
            {
                const string key = "SeverityToColorConverter";
                if (root?.Resources != null && root.Resources.TryGetValue(key, out var local))
                    return local as IValueConverter;
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var shared))
                    return shared as IValueConverter;
                return null;
            }
        }
    }
}
