/*
 * A field built in code: a caption label above a row that holds a text entry and a drop-down
 * picker. Each part is bound to this view's own bindable properties. Text binds two-way by
 * default, so a page bound to it sees what is typed. Choosing a picker item copies that item into
 * Text.
 */
using System.Collections;

namespace VelriLio.Maui.RemediationPlan.Views;

/// <summary>
/// An editable combo: a caption, a text box, and a list of suggestions; picking one fills the text.
/// </summary>
public sealed class ComboField : ContentView
{
    public static readonly BindableProperty LabelTextProperty =
        BindableProperty.Create(nameof(LabelText), typeof(string), typeof(ComboField), "");

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(ComboField), "", BindingMode.TwoWay);

    public static readonly BindableProperty OptionsProperty =
        BindableProperty.Create(nameof(Options), typeof(IList), typeof(ComboField));

    public ComboField()
    {
        var label = new Label { FontSize = 12 };
        label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));
        var entry = new Entry();
        entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
        var picker = new Picker { Title = "▾" };
        picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(Options), source: this));
        // Only string items are copied. Choosing the already selected item again fires no change,
        // so text typed since that pick is not overwritten.
        picker.SelectedIndexChanged += (_, _) => { if (picker.SelectedItem is string s) Text = s; };
        // The entry takes the remaining width in column 0, and the picker sizes to its content in
        // column 1.
        var row = new Grid { ColumnDefinitions = { new(GridLength.Star), new(GridLength.Auto) } };
        row.Add(entry);
        row.Add(picker, 1);
        Content = new VerticalStackLayout { Spacing = 2, Children = { label, row } };
    }

    public string LabelText { get => (string)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public IList? Options { get => (IList?)GetValue(OptionsProperty); set => SetValue(OptionsProperty, value); }
}
