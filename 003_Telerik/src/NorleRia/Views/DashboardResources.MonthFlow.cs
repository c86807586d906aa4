/*
 * Builds the visual for one MonthFlow row: the month name on the left, two horizontal bars in the
 * middle for the new and fixed counts, and the net value on the right. Each element binds by
 * property name to the MonthFlow set as its binding context. Colours come from theme resources
 * instead of fixed values. The method makes a fresh element tree on each call and returns it as
 * object.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using NorleRia.Helpers;

namespace NorleRia.Views
{
    public partial class DashboardResources : ResourceDictionary
    {
        private sealed class MonthFlowTemplate
        {
            internal object LoadDataTemplate()
            {
                // The middle star column takes whatever width the fixed columns and the two 8-unit
                // gaps leave. For example, a 400-wide row gives it 400 − 70 − 56 − 16 = 258. The
                // padding is 3 above and below only.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(new GridLength(70.0)),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(new GridLength(56.0))),
                    ColumnSpacing = 8.0,
                    Padding = new Thickness(0.0, 3.0)
                };

                var monthLabel = new Label
                {
                    FontSize = 12.0,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(monthLabel, 0);
                monthLabel.SetBinding(Label.TextProperty, nameof(MonthFlow.Month));
                // A dynamic resource is looked up by key and updates when the resource changes, so
                // a theme switch recolours rows that are already built.
                monthLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
                grid.Children.Add(monthLabel);

                var barsStack = new VerticalStackLayout
                {
                    Spacing = 2.0,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(barsStack, 1);

                // The bar and its count sit in a horizontal stack, so the count follows the bar's
                // end. If NewWidth is 40, the count starts at 46.
                var newRow = new HorizontalStackLayout { Spacing = 6.0 };

                var newBar = new BoxView
                {
                    HeightRequest = 9.0,
                    CornerRadius = new CornerRadius(2.0),
                    VerticalOptions = LayoutOptions.Center
                };
                // The width is taken as given from MonthFlow.NewWidth, so any scaling of counts to
                // bar lengths is done before binding.
                newBar.SetBinding(VisualElement.WidthRequestProperty, nameof(MonthFlow.NewWidth));
                newBar.SetDynamicResource(BoxView.ColorProperty, "RadWarningColor");
                newRow.Children.Add(newBar);

                var newLabel = new Label
                {
                    FontSize = 10.0,
                    VerticalOptions = LayoutOptions.Center
                };
                newLabel.SetBinding(Label.TextProperty, nameof(MonthFlow.New));
                newLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
                newRow.Children.Add(newLabel);

                barsStack.Children.Add(newRow);

                // This row repeats the new-count row but binds to FixedWidth and Fixed and uses
                // the success colour.
                var fixedRow = new HorizontalStackLayout { Spacing = 6.0 };

                var fixedBar = new BoxView
                {
                    HeightRequest = 9.0,
                    CornerRadius = new CornerRadius(2.0),
                    VerticalOptions = LayoutOptions.Center
                };
                fixedBar.SetBinding(VisualElement.WidthRequestProperty, nameof(MonthFlow.FixedWidth));
                fixedBar.SetDynamicResource(BoxView.ColorProperty, "RadSuccessColor");
                fixedRow.Children.Add(fixedBar);

                var fixedLabel = new Label
                {
                    FontSize = 10.0,
                    VerticalOptions = LayoutOptions.Center
                };
                fixedLabel.SetBinding(Label.TextProperty, nameof(MonthFlow.Fixed));
                fixedLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
                fixedRow.Children.Add(fixedLabel);

                barsStack.Children.Add(fixedRow);
                grid.Children.Add(barsStack);

                var netLabel = new Label
                {
                    FontSize = 12.0,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // The net value is end-aligned in the fixed 56-unit column, so net values line up
                // on their right edge across rows.
                Grid.SetColumn(netLabel, 2);
                netLabel.SetBinding(Label.TextProperty, new Binding(nameof(MonthFlow.Net), BindingMode.OneWay));
                netLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
                grid.Children.Add(netLabel);

                return grid;
            }
        }
    }
}
