/*
 * Supplies the row template for bulk-editing fields in PoamUpdateView and defines StatusCard, a
 * card control whose title, state, detail, count, command and active flag are bindable properties.
 * Each template row binds by property name to a PoamBulkField item, and StatusCard stores all of
 * its values through its BindableProperty fields.
 */
using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
    /// <summary>
    /// The factory runs once per item, so each row gets its own controls, with the item as the
    /// binding context.
    /// </summary>
    private static DataTemplate CreateBulkFieldTemplate() => new(() =>
    {
        var apply = new CheckBox();
        // TwoWay binding writes a tick back to Apply, which lets the user mark this field for
        // inclusion.
        apply.SetBinding(CheckBox.IsCheckedProperty, nameof(PoamBulkField.Apply), BindingMode.TwoWay);

        var label = new Label();
        label.SetBinding(Label.TextProperty, nameof(PoamBulkField.Label));

        var entry = new Entry();
        // Entry, editor and picker all edit TextValue, and the IsText, IsMultiline and IsCombo
        // flags decide which of them is shown.
        entry.SetBinding(VisualElement.IsVisibleProperty, nameof(PoamBulkField.IsText));
        entry.SetBinding(Entry.TextProperty, nameof(PoamBulkField.TextValue), BindingMode.TwoWay);

        var editor = new Editor();
        editor.SetBinding(VisualElement.IsVisibleProperty, nameof(PoamBulkField.IsMultiline));
        editor.SetBinding(Editor.TextProperty, nameof(PoamBulkField.TextValue), BindingMode.TwoWay);

        var picker = new Picker();
        picker.SetBinding(VisualElement.IsVisibleProperty, nameof(PoamBulkField.IsCombo));
        picker.SetBinding(Picker.ItemsSourceProperty, nameof(PoamBulkField.Options));
        // The picker's selected option is written into the same TextValue that the text inputs
        // use, rather than into a separate property.
        picker.SetBinding(Picker.SelectedItemProperty, nameof(PoamBulkField.TextValue), BindingMode.TwoWay);

        // The checkbox and label share one line, and the input controls stack beneath them.
        return new VerticalStackLayout
        {
            Children =
            {
                new HorizontalStackLayout { Children = { apply, label } },
                entry,
                editor,
                picker
            }
        };
    });
}

public partial class StatusCard : ContentView
{
    public StatusCard()
    {
        // The theme defaults are ensured before InitializeComponent, so they exist when the markup
        // loads.
        EmassKitTheme.EnsureDefaults();
        InitializeComponent();
    }

    /// <summary>
    /// Unset values default to an empty Title, State None, an empty Detail, Count 0 and IsActive
    /// false. Command and CommandParameter have no default.
    /// </summary>
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(StatusCard), string.Empty);
    public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(Models.DashboardState), typeof(StatusCard), Models.DashboardState.None);
    public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(StatusCard), string.Empty);
    public static readonly BindableProperty CountProperty = BindableProperty.Create(nameof(Count), typeof(int), typeof(StatusCard), 0);
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(StatusCard));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(StatusCard));
    public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(StatusCard), false);

    /// <summary>
    /// Each wrapper only reads or writes its bindable property, so code, bindings and styles all
    /// share one stored value.
    /// </summary>
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public Models.DashboardState State { get => (Models.DashboardState)GetValue(StateProperty); set => SetValue(StateProperty, value); }
    public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }
    public System.Windows.Input.ICommand? Command { get => (System.Windows.Input.ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
}
