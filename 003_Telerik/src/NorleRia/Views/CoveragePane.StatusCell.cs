/*
 * Builds the Status column's cell template as a factory that gives each cell its own bold label,
 * bound to the row's Status text. The text starts in the theme's success color, and data triggers
 * override it. "Unverifiable" gets the warning color, "Not needed" gets a muted color at normal
 * weight, and a Flagged value matching "True" gets the error color. All colors are dynamic
 * resources, so they follow theme changes at runtime.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using NorleRia.ViewModels;
using VelriLio.Maui.DataGridKit;
using VelriLio.Maui.DataGridKit.Behaviors;
using VelriLio.Maui.DataGridKit.Commands;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Maui.DataGridKit.Selection;
using VelriLio.Maui.DataGridKit.ToolTips;
using Telerik.Maui;

namespace NorleRia.Views;

public partial class CoveragePane : ContentView
{
    /// <summary>
    /// Cell template for the Status column: bold status text, colored by
    /// status and highlighted in the error color when the item is flagged.
    /// </summary>
    private static DataTemplate CreateStatusCellTemplate() => new DataTemplate(() =>
    {
        var label = new Label
        {
            FontSize = 13d,
            FontAttributes = FontAttributes.Bold,
            Padding = new Thickness(8d, 0d),
            VerticalOptions = LayoutOptions.Center
        };
        label.SetBinding(Label.TextProperty, "Status");
        // The success color is the fallback for every status text other than the two matched
        // below.
        label.SetDynamicResource(Label.TextColorProperty, "RadSuccessOnSurfaceColor");

        // The Value is compared as exact text, so a status differing only in case or spacing keeps
        // the success color.
        var unverifiableTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("Status"),
            Value = "Unverifiable"
        };
        unverifiableTrigger.Setters.Add(new Setter
        {
            Property = Label.TextColorProperty,
            Value = new DynamicResource("RadWarningOnSurfaceColor")
        });
        label.Triggers.Add(unverifiableTrigger);

        var notNeededTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("Status"),
            Value = "Not needed"
        };
        notNeededTrigger.Setters.Add(new Setter
        {
            Property = Label.TextColorProperty,
            Value = new DynamicResource("RadOnSurfaceLowColor")
        });
        // Only this trigger also changes weight, removing the bold set on the label.
        notNeededTrigger.Setters.Add(new Setter
        {
            Property = Label.FontAttributesProperty,
            Value = FontAttributes.None
        });
        label.Triggers.Add(notNeededTrigger);

        // This trigger binds Flagged rather than Status, so a flagged row can match this trigger
        // and a status trigger at the same time.
        var flaggedTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("Flagged"),
            Value = "True"
        };
        flaggedTrigger.Setters.Add(new Setter
        {
            Property = Label.TextColorProperty,
            Value = new DynamicResource("RadErrorOnSurfaceColor")
        });
        label.Triggers.Add(flaggedTrigger);

        return label;
    });
}
