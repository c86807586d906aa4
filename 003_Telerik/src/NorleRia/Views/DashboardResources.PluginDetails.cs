/*
 * Builds in code the card shown for each scan plugin detail row: a header with an in-scan badge
 * and the plugin name, a meta line, an output label that can collapse, and a tappable
 * expand/collapse toggle. The template factory runs the view builder once per realized item. Every
 * binding resolves against that item's BindingContext, so the view model drives badge colour,
 * output length and toggle text by changing its properties. Most colours come from dynamic
 * resources, and one colour comes from a single lookup in this dictionary and then the
 * application's resources.
 */
namespace NorleRia.Views;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using NorleRia.ViewModels;
using VelriLio.Maui.DataGridKit.Behaviors;

/// <summary>
/// Shared resources for the dashboard views, including the row template for
/// <see cref="ScanPluginDetail"/> items.
/// </summary>
public partial class DashboardResources : ResourceDictionary
{
    /// <summary>
    /// Row template for a <see cref="ScanPluginDetail"/>: an in-scan badge beside the plugin name,
    /// the meta line, the collapsible output and the expand/collapse toggle.
    /// </summary>
    internal DataTemplate CreateScanPluginDetailTemplate()
    {
        // Passing the method as the factory gives each row its own controls, because a MAUI
        // element can have only one parent.
        return new DataTemplate(CreateScanPluginDetailView);
    }

    private object CreateScanPluginDetailView()
    {
        var inScanLabel = new Label
        {
            FontSize = 10,
            TextColor = Colors.White
        };
        inScanLabel.SetBinding(Label.TextProperty, new Binding(nameof(ScanPluginDetail.InScanLabel)));

        var inScanBadge = new Border
        {
            Padding = new Thickness(6, 1),
            VerticalOptions = LayoutOptions.Start,
            BackgroundColor = Color.FromRgb(154, 160, 166),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(3) },
            Content = inScanLabel
        };
        // The badge sits in the Auto column and takes the width of its text; the name fills the
        // star column and wraps within the space left.
        Grid.SetColumn(inScanBadge, 0);
        inScanBadge.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ScanPluginDetail.ShowInScan)));

        // While the bound InScan value matches "True", the trigger replaces the fixed grey
        // background with the RadSuccessColor resource; when it stops matching, the grey set in
        // the initializer returns.
        var inScanTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding(nameof(ScanPluginDetail.InScan)),
            Value = "True"
        };
        inScanTrigger.Setters.Add(new Setter
        {
            Property = VisualElement.BackgroundColorProperty,
            Value = new DynamicResource("RadSuccessColor")
        });
        inScanBadge.Triggers.Add(inScanTrigger);

        var nameLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 13,
            LineBreakMode = LineBreakMode.WordWrap,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(nameLabel, 1);
        nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(ScanPluginDetail.Name)));
        nameLabel.SetValue(TextSelection.IsEnabledProperty, true);

        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 6
        };
        header.Children.Add(inScanBadge);
        header.Children.Add(nameLabel);

        var metaLabel = new Label
        {
            FontSize = 11
        };
        metaLabel.SetBinding(Label.TextProperty, new Binding(nameof(ScanPluginDetail.Meta)));
        metaLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        metaLabel.SetValue(TextSelection.IsEnabledProperty, true);

        var outputLabel = new Label
        {
            FontSize = 12,
            LineBreakMode = LineBreakMode.WordWrap
        };
        outputLabel.SetBinding(Label.TextProperty, new Binding(nameof(ScanPluginDetail.Output)));
        // The output's line limit comes from the item, so the view model collapses or expands the
        // text by changing OutputMaxLines.
        outputLabel.SetBinding(Label.MaxLinesProperty, new Binding(nameof(ScanPluginDetail.OutputMaxLines)));
        // The label is hidden when the item reports no output, so an empty row leaves no blank gap
        // in the stack.
        outputLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ScanPluginDetail.HasOutput)));
        outputLabel.SetValue(TextSelection.IsEnabledProperty, true);

        var toggleLabel = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold
        };
        toggleLabel.SetBinding(Label.TextProperty, new Binding(nameof(ScanPluginDetail.ToggleText)));
        // Primary is read once, when the row is built, so later changes to that resource don't
        // reach existing rows; if neither dictionary has it, the toggle keeps the default text
        // colour.
        if (FindStaticResource("Primary") is { } primary)
        {
            toggleLabel.SetValue(Label.TextColorProperty, primary);
        }
        // The toggle is shown only when the item reports CanCollapse.
        toggleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ScanPluginDetail.CanCollapse)));

        var toggleTap = new TapGestureRecognizer();
        // A tap on the toggle label runs the item's ToggleExpandedCommand.
        toggleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ScanPluginDetail.ToggleExpandedCommand)));
        toggleLabel.GestureRecognizers.Add(toggleTap);

        var body = new VerticalStackLayout
        {
            Spacing = 4
        };
        body.Children.Add(header);
        body.Children.Add(metaLabel);
        body.Children.Add(outputLabel);
        body.Children.Add(toggleLabel);

        // The 8-unit bottom margin spaces consecutive cards; stroke and background follow theme
        // changes through the dynamic resources set below.
        var card = new Border
        {
            Padding = new Thickness(10, 8),
            Margin = new Thickness(0, 0, 0, 8),
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(6) },
            Content = body
        };
        card.SetDynamicResource(Border.StrokeProperty, "RadBorderColor");
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceColor");

        return card;
    }

    /// <summary>
    /// Looks in this dictionary first, then in the current application's resources, and returns
    /// null when neither has the key.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (TryGetValue(key, out var value))
        {
            return value;
        }

        // The comparison with true turns the nullable result into a plain bool, so a missing
        // Application.Current or a missing key both give null.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
