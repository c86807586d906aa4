using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

/// <summary>
/// The list "Bulk Update" form over a <see cref="ListBulkUpdateViewModel"/> (its binding
/// context): one row a field with its Apply box, label and the editor its kind takes, then the
/// status line and Apply / Cancel.
/// </summary>
public sealed class ListBulkUpdateView : ContentView
{
    public ListBulkUpdateView()
    {
        var subtitle = new Label { FontSize = 12 };
        subtitle.SetBinding(Label.TextProperty, nameof(ListBulkUpdateViewModel.Subtitle));

        var fields = new VerticalStackLayout { Spacing = 6 };
        BindableLayout.SetItemTemplate(fields, new DataTemplate(FieldRow));
        fields.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ListBulkUpdateViewModel.Fields));

        var status = new Label { FontSize = 12 };
        status.SetBinding(Label.TextProperty, nameof(ListBulkUpdateViewModel.StatusMessage));

        var apply = new Button { Text = "Apply" };
        apply.SetBinding(Button.CommandProperty, nameof(ListBulkUpdateViewModel.ApplyChangesCommand));
        var cancel = new Button { Text = "Cancel" };
        cancel.SetBinding(Button.CommandProperty, nameof(ListBulkUpdateViewModel.CancelCommand));

        Content = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { subtitle, fields, status, new HorizontalStackLayout { Spacing = 8, Children = { apply, cancel } } },
        };
    }

    /// <summary>A field's row; only the editor of its kind shows.</summary>
    private static View FieldRow()
    {
        var applyBox = new CheckBox();
        applyBox.SetBinding(CheckBox.IsCheckedProperty, nameof(BulkFieldViewModel.Apply));
        var label = new Label { WidthRequest = 140, VerticalOptions = LayoutOptions.Center };
        label.SetBinding(Label.TextProperty, nameof(BulkFieldViewModel.Label));

        var text = new Entry { WidthRequest = 260 };
        text.SetBinding(Entry.TextProperty, nameof(BulkFieldViewModel.TextValue));
        text.SetBinding(IsVisibleProperty, nameof(BulkFieldViewModel.IsText));

        // Options before the value, so the picker finds the value among them.
        var combo = new Picker { WidthRequest = 260 };
        combo.SetBinding(Picker.ItemsSourceProperty, nameof(BulkFieldViewModel.Options));
        combo.SetBinding(Picker.SelectedItemProperty, nameof(BulkFieldViewModel.TextValue));
        combo.SetBinding(IsVisibleProperty, nameof(BulkFieldViewModel.IsCombo));

        var toggle = new CheckBox();
        toggle.SetBinding(CheckBox.IsCheckedProperty, nameof(BulkFieldViewModel.BoolValue));
        toggle.SetBinding(IsVisibleProperty, nameof(BulkFieldViewModel.IsBool));

        var date = new DatePicker();
        date.SetBinding(DatePicker.DateProperty, nameof(BulkFieldViewModel.DateValue));
        date.SetBinding(IsVisibleProperty, nameof(BulkFieldViewModel.IsDate));

        return new HorizontalStackLayout { Spacing = 8, Children = { applyBox, label, text, combo, toggle, date } };
    }
}
