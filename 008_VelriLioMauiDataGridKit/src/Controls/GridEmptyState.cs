/*
 * Builds a themed card for a data grid with nothing to show: a title, an optional message, a
 * wrapping row of action buttons and an optional numbered step list. The content is built once,
 * when the view first gets a parent, from init-only properties, so later changes are not
 * reflected. Build stacks these parts in a column inside a bordered card, calling BuildActions and
 * BuildSteps only when their lists are non-empty. Colours are set as dynamic resource keys, so
 * they update when those resources change.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace VelriLio.Maui.DataGridKit.Controls;

public sealed class GridEmptyState : ContentView
{
    public string Title { get; init; } = "";
    public string? Message { get; init; }
    public IReadOnlyList<EmptyStateAction> Actions { get; init; } = System.Array.Empty<EmptyStateAction>();

    // Order shown, and which one is current (1-based, 0 = none done yet)
    public IReadOnlyList<string> Steps { get; init; } = System.Array.Empty<string>();
    public int CurrentStep { get; init; }

    /// <summary>
    /// Content is built only while it is null, so re-parenting the view keeps the first card and
    /// any Content set by the caller is never replaced.
    /// </summary>
    protected override void OnParentSet()
    {
        base.OnParentSet();
        if (Content == null)
            Content = Build();
    }

    private View Build()
    {
        var column = new VerticalStackLayout { Spacing = 12 };

        var title = new Label
        {
            Text = Title,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.WordWrap
        };
        title.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        // Marking the title as a level-2 heading lets screen readers announce it as a heading.
        SemanticProperties.SetHeadingLevel(title, SemanticHeadingLevel.Level2);
        column.Add(title);

        // Null, empty or whitespace-only messages add no label at all, rather than an empty gap in
        // the column.
        if (!string.IsNullOrWhiteSpace(Message))
        {
            var message = new Label { Text = Message, FontSize = 14, LineBreakMode = LineBreakMode.WordWrap };
            message.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
            column.Add(message);
        }

        if (Actions.Count > 0)
            column.Add(BuildActions());

        if (Steps.Count > 0)
            column.Add(BuildSteps());

        // The card is centred and capped at 640 wide, so on wide screens it does not stretch
        // across the grid.
        var card = new Border
        {
            Padding = new Thickness(24, 20),
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            MaximumWidthRequest = 640,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(16, 32, 16, 16),
            Content = column
        };
        card.SetDynamicResource(Border.BackgroundColorProperty, "RadSurfaceAltColor");
        card.SetDynamicResource(Border.StrokeProperty, "RadBorderColor");

        return card;
    }

    private View BuildActions()
    {
        // WrapLayout moves buttons onto a new row when the card's width runs out, so long action
        // lists do not overflow.
        var row = new WrapLayout { HorizontalSpacing = 8, VerticalSpacing = 8 };

        foreach (var action in Actions)
        {
            var button = new Button
            {
                Text = action.Text,
                Command = action.Command,
                MinimumHeightRequest = 32,
                Padding = new Thickness(14, 6),
                CornerRadius = 4,
                BorderWidth = 1
            };

            // Primary actions get bold text and primary colours; every other action uses the
            // subtle base colours.
            if (action.IsPrimary)
            {
                button.FontAttributes = FontAttributes.Bold;
                button.SetDynamicResource(Button.BackgroundColorProperty, "RadPrimaryColor");
                button.SetDynamicResource(Button.BorderColorProperty, "RadPrimaryColor");
                button.SetDynamicResource(Button.TextColorProperty, "RadOnPrimaryColor");
            }
            else
            {
                button.SetDynamicResource(Button.BackgroundColorProperty, "RadBaseSubtleColor");
                button.SetDynamicResource(Button.BorderColorProperty, "RadBorderAltColor");
                button.SetDynamicResource(Button.TextColorProperty, "RadOnBaseColor");
            }

            // A tooltip is attached only when the action has non-blank tooltip text.
            if (!string.IsNullOrWhiteSpace(action.ToolTip))
                ToolTipProperties.SetText(button, action.ToolTip);

            row.Add(button);
        }

        return row;
    }

    private View BuildSteps()
    {
        var column = new VerticalStackLayout { Spacing = 6, Margin = new Thickness(0, 4, 0, 0) };

        for (var i = 0; i < Steps.Count; i++)
        {
            // Steps are 1-based here: with three steps and CurrentStep 2, step 1 is done and shows
            // ✓, step 2 is current and step 3 shows "3". With CurrentStep 0, nothing is done or
            // current. If CurrentStep is past the last step, every step is done and none is
            // current.
            var isCurrent = i + 1 == CurrentStep;
            var isDone = CurrentStep > 0 && i + 1 < CurrentStep;

            var mark = new Label
            {
                Text = isDone ? "✓" : (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // A 22×22 border with corner radius 11 draws the badge as a circle.
            var badge = new Border
            {
                WidthRequest = 22,
                HeightRequest = 22,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = 11 },
                VerticalOptions = LayoutOptions.Center,
                Content = mark
            };
            badge.SetDynamicResource(Border.BackgroundColorProperty,
                isCurrent ? "RadPrimaryColor" : "RadPrimarySubtleColor");
            mark.SetDynamicResource(Label.TextColorProperty,
                isCurrent ? "RadOnPrimaryColor" : "RadPrimaryOnSubtleColor");

            // The current step is marked by bold text and an appended "(you are here)", in
            // addition to its filled badge.
            var label = new Label
            {
                Text = isCurrent ? Steps[i] + "  (you are here)" : Steps[i],
                FontSize = 14,
                FontAttributes = isCurrent ? FontAttributes.Bold : FontAttributes.None,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            label.SetDynamicResource(Label.TextColorProperty,
                isCurrent ? "RadOnSurfaceColor" : "RadOnSurfaceLowColor");

            // The Auto column fits the badge, and the Star column gives the label the remaining
            // width so that it can word-wrap.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 10
            };
            grid.Add(badge, 0, 0);
            grid.Add(label, 1, 0);

            column.Add(grid);
        }

        return column;
    }

    /// <summary>
    /// The button created for each action runs Command when tapped. IsPrimary and ToolTip only
    /// change the button's look.
    /// </summary>
    public sealed record EmptyStateAction(string Text, ICommand Command, bool IsPrimary = false, string? ToolTip = null);
}
