using Microsoft.Maui.Controls;
using NorleRia.ViewModels;

namespace NorleRia.Views;

public partial class SlideBuilderView
{
    /// <summary>
    /// Item template for a column choice card: a check box bound two-way to the choice's selection state and a
    /// label showing its name. The tap and drag gestures pass the choice itself as their parameter.
    /// </summary>
    private static DataTemplate CreateColumnChoiceTemplate()
    {
        // The factory runs once per item, so every card gets its own controls and gestures.
        return new DataTemplate(() =>
        {
            var check = new CheckBox();
            // Two-way, so ticking the box writes back to IsSelected.
            check.SetBinding(CheckBox.IsCheckedProperty,
                new Binding(nameof(SlideColumnChoice.IsSelected), BindingMode.TwoWay));

            var label = new Label();
            label.SetBinding(Label.TextProperty, nameof(SlideColumnChoice.Name));

            var tap = new TapGestureRecognizer();
            // The "." path binds the parameter to the choice itself, so the handler receives the
            // item rather than a property of it.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var drag = new DragGestureRecognizer();
            drag.SetBinding(DragGestureRecognizer.DragStartingCommandParameterProperty, ".");

            var row = new HorizontalStackLayout { check, label };
            // Attached to the row, so tapping or dragging anywhere on the card counts.
            row.GestureRecognizers.Add(tap);
            row.GestureRecognizers.Add(drag);
            return row;
        });
    }
}
