/*
 * Builds each slide-column row in code rather than XAML: a name label, an aggregate picker, a
 * checkbox, a note entry and Up, Down and Remove buttons, all bound to one SlideColumnItem. The
 * picker, checkbox and entry bind two-way, so user edits flow back to the item.
 */
using CommunityToolkit.Mvvm.Input;
using NorleRia.Services;
using NorleRia.ViewModels;
namespace NorleRia.Views;

public partial class SlideBuilderView : ContentView
{
    public SlideBuilderView() => InitializeComponent();

    /// <summary>
    /// Static, so every view shares one template; the factory still builds fresh controls for each
    /// item shown.
    /// </summary>
    private static readonly DataTemplate ColumnItemTemplate = new(() =>
    {
        var name = new Label { VerticalOptions = LayoutOptions.Center };
        name.SetBinding(Label.TextProperty, nameof(SlideColumnItem.Name));

        var aggregate = new Picker { WidthRequest = 140, ItemsSource = SlideColumnItem.AggregateLabels };
        // The bound index selects from AggregateLabels, so AggregateIndex follows that list's
        // order.
        aggregate.SetBinding(Picker.SelectedIndexProperty, nameof(SlideColumnItem.AggregateIndex), BindingMode.TwoWay);

        var showAggregate = new CheckBox { VerticalOptions = LayoutOptions.Center };
        showAggregate.SetBinding(CheckBox.IsCheckedProperty, nameof(SlideColumnItem.ShowAggregate), BindingMode.TwoWay);

        var note = new Entry { Placeholder = "Note", WidthRequest = 200 };
        note.SetBinding(Entry.TextProperty, nameof(SlideColumnItem.Note), BindingMode.TwoWay);

        var up = new Button { Text = "Up" };
        // Each button takes its command from the row's own item, not from the view.
        up.SetBinding(Button.CommandProperty, nameof(SlideColumnItem.UpCommand));

        var down = new Button { Text = "Down" };
        down.SetBinding(Button.CommandProperty, nameof(SlideColumnItem.DownCommand));

        var remove = new Button { Text = "Remove" };
        remove.SetBinding(Button.CommandProperty, nameof(SlideColumnItem.RemoveCommand));

        // The order of Children sets the left-to-right order of the row.
        return new HorizontalStackLayout
        {
            Spacing = 6,
            Children = { name, aggregate, showAggregate, note, up, down, remove }
        };
    });
}
