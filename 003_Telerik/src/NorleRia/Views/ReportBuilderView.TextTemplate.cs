/*
 * Builds a data template that shows each item as a word-wrapped 12-point label whose text is the
 * bound item itself.
 */
#pragma warning disable CA1416
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using NorleRia.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

[XamlFilePath("Views\\ReportBuilderView.xaml")]
public partial class ReportBuilderView : ContentView
{
    private static DataTemplate CreateTextItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var label = new Label
            {
                FontSize = 12d,
                LineBreakMode = LineBreakMode.WordWrap
            };
            // The "." path binds to the whole item, so its string form is shown.
            label.SetBinding(Label.TextProperty, new Binding("."));
            // A dynamic resource re-reads the color whenever that resource is replaced at runtime.
            label.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
            return label;
        });
    }
}
