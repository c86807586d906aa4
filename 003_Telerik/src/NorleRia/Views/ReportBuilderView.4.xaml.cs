/*
 * Builds, in code, the row layout used for each report section. Each row is a bordered five-column
 * grid whose check box, labels and count bind to the row's own section item. The two reorder
 * buttons instead take their commands from builderRoot's binding context and pass the row item as
 * the parameter. Colors come from dynamic resource keys rather than fixed values.
 */
using NorleRia.ViewModels;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

/// <summary>
/// Renders the Build Report section builder. Each section is shown as a card row with a
/// selection check box, its title, description, optional note and count, and move-up /
/// move-down buttons bound to the commands of the builder's binding context.
/// </summary>
public partial class ReportBuilderView : ContentView
{
    public ReportBuilderView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The factory runs each time the template creates a row, so every row gets its own border,
    /// grid and bindings; builderRoot is read at that moment, not when the template object is
    /// built.
    /// </summary>
    private DataTemplate CreateSectionRowTemplate() => new DataTemplate(() =>
    {
        var border = new RadBorder
        {
            Padding = new Thickness(10, 8),
            Margin = new Thickness(0, 3),
            CornerRadius = new Thickness(4),
            BorderThickness = new Thickness(1)
        };
        // A dynamic resource stays linked to its key, so replacing that resource later recolors
        // rows that already exist.
        border.SetDynamicResource(RadBorder.BorderColorProperty, "RadBaseSubtleColor");
        border.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceColor");

        // Only the second column stretches, so long titles and descriptions wrap rather than
        // pushing the count and buttons out of view.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        var selectCheck = new RadCheckBox { VerticalOptions = LayoutOptions.Center };
        // Two-way, so ticking the box writes IsSelected back to the item and item changes update
        // the box.
        selectCheck.SetBinding(RadCheckBox.IsCheckedProperty, new Binding(nameof(ReportSectionItem.IsSelected), BindingMode.TwoWay));
        grid.Add(selectCheck, 0);

        var textStack = new VerticalStackLayout { Spacing = 1 };

        var titleLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 13
        };
        titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportSectionItem.Title)));
        titleLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        textStack.Children.Add(titleLabel);

        var descriptionLabel = new Label
        {
            FontSize = 11,
            LineBreakMode = LineBreakMode.WordWrap
        };
        descriptionLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportSectionItem.Description)));
        descriptionLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        textStack.Children.Add(descriptionLabel);

        var noteLabel = new Label
        {
            FontSize = 11,
            LineBreakMode = LineBreakMode.WordWrap
        };
        noteLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportSectionItem.Note)));
        // When HasNote is false the label is hidden and takes no space, so rows without a note
        // stay compact.
        noteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ReportSectionItem.HasNote)));
        noteLabel.SetDynamicResource(Label.TextColorProperty, "RadWarningOnSurfaceColor");
        textStack.Children.Add(noteLabel);

        grid.Add(textStack, 1);

        // Auto columns are sized per row, so the minimum width with end alignment keeps counts and
        // buttons roughly lined up across rows when count texts differ in length.
        var countLabel = new Label
        {
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center,
            MinimumWidthRequest = 70,
            HorizontalTextAlignment = TextAlignment.End
        };
        countLabel.SetBinding(Label.TextProperty, new Binding(nameof(ReportSectionItem.CountText)));
        countLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        grid.Add(countLabel, 2);

        var moveUpButton = new RadButton
        {
            Text = "▲",
            Padding = new Thickness(8, 2),
            FontSize = 11,
            VerticalOptions = LayoutOptions.Center
        };
        ToolTipProperties.SetText(moveUpButton, "Move earlier in the report");
        // The row's binding context is the section item, so the command is looked up on
        // builderRoot's binding context instead; the "." parameter passes the item itself, telling
        // the command which section to move.
        moveUpButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.MoveUpCommand", source: builderRoot));
        moveUpButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        grid.Add(moveUpButton, 3);

        var moveDownButton = new RadButton
        {
            Text = "▼",
            Padding = new Thickness(8, 2),
            FontSize = 11,
            VerticalOptions = LayoutOptions.Center
        };
        ToolTipProperties.SetText(moveDownButton, "Move later in the report");
        // Same lookup as the up button, so both commands receive the row's section item.
        moveDownButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.MoveDownCommand", source: builderRoot));
        moveDownButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        grid.Add(moveDownButton, 4);

        border.Content = grid;
        return border;
    });
}
