/*
 * Builds, in code, the grid that shows one priority item: a row of seven cells whose controls bind
 * to that item as their BindingContext. The move buttons find the view model's move commands
 * through an ancestor lookup and pass the item itself as the parameter. The text entries and check
 * boxes write user edits back to the item through two-way bindings.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class CreateTrImportView : ContentView
{
    /// <summary>
    /// Each call builds a new grid with its own controls, so no two rows share control instances.
    /// </summary>
    object CreatePriorityItem()
    {
        var moveUpButton = new Button
        {
            Text = "▲",
            FontSize = 11.0,
            Padding = new Thickness(2.0)
        };
        Grid.SetColumn(moveUpButton, 0);
        // FindAncestorBindingContext searches up the visual tree for an ancestor whose
        // BindingContext is a CreateTrImportViewModel. The command therefore resolves only after
        // the grid is placed under such an element.
        moveUpButton.SetBinding(Button.CommandProperty, new Binding
        {
            Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CreateTrImportViewModel)),
            Path = "MovePriorityUpCommand"
        });
        // Path "." passes the row's whole BindingContext as the parameter, which tells the shared
        // command which item to move.
        moveUpButton.SetBinding(Button.CommandParameterProperty, new Binding
        {
            Path = "."
        });

        var moveDownButton = new Button
        {
            Text = "▼",
            FontSize = 11.0,
            Padding = new Thickness(2.0)
        };
        Grid.SetColumn(moveDownButton, 1);
        // This works like the up button, but binds the down command.
        moveDownButton.SetBinding(Button.CommandProperty, new Binding
        {
            Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CreateTrImportViewModel)),
            Path = "MovePriorityDownCommand"
        });
        moveDownButton.SetBinding(Button.CommandParameterProperty, new Binding
        {
            Path = "."
        });

        var priorityLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(priorityLabel, 2);
        // With no Mode set, the label takes the binding's default mode for Label.Text, so it shows
        // Priority but never writes it back.
        priorityLabel.SetBinding(Label.TextProperty, new Binding
        {
            Path = "Priority"
        });

        var prependEntry = new Entry
        {
            Placeholder = "Prepend text"
        };
        Grid.SetColumn(prependEntry, 3);
        // TwoWay sends typed text back to PrependText, so the item keeps what the user entered.
        prependEntry.SetBinding(Entry.TextProperty, new Binding
        {
            Mode = BindingMode.TwoWay,
            Path = "PrependText"
        });

        var appendEntry = new Entry
        {
            Placeholder = "Append text"
        };
        Grid.SetColumn(appendEntry, 4);
        appendEntry.SetBinding(Entry.TextProperty, new Binding
        {
            Mode = BindingMode.TwoWay,
            Path = "AppendText"
        });

        var lineBreakCheckBox = new CheckBox
        {
            VerticalOptions = LayoutOptions.Center
        };
        lineBreakCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding
        {
            Mode = BindingMode.TwoWay,
            Path = "AddLineBreak"
        });

        var lineBreakLayout = new HorizontalStackLayout
        {
            Spacing = 2.0,
            Children =
            {
                lineBreakCheckBox,
                new Label
                {
                    Text = "Line break",
                    FontSize = 12.0,
                    VerticalOptions = LayoutOptions.Center
                }
            }
        };
        // The column is set on the stack layout rather than the check box, because Grid.SetColumn
        // places only the grid's direct children.
        Grid.SetColumn(lineBreakLayout, 5);

        var excludeCheckBox = new CheckBox
        {
            VerticalOptions = LayoutOptions.Center
        };
        excludeCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding
        {
            Mode = BindingMode.TwoWay,
            Path = "ExcludeWhenSecondary"
        });

        var excludeLayout = new HorizontalStackLayout
        {
            Spacing = 2.0,
            Children =
            {
                excludeCheckBox,
                new Label
                {
                    Text = "Exclude when secondary",
                    FontSize = 12.0,
                    VerticalOptions = LayoutOptions.Center
                }
            }
        };
        Grid.SetColumn(excludeLayout, 6);

        // Example widths for a 1000-unit row whose Auto columns each measure 120: six gaps of 6
        // take 36, leaving 1000−36−36−220−240−36 = 432, so each star column gets 216.
        return new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(36.0) },
                new ColumnDefinition { Width = new GridLength(36.0) },
                new ColumnDefinition { Width = new GridLength(220.0) },
                new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) },
            },
            ColumnSpacing = 6.0,
            Children =
            {
                moveUpButton,
                moveDownButton,
                priorityLabel,
                prependEntry,
                appendEntry,
                lineBreakLayout,
                excludeLayout
            }
        };
    }
}
