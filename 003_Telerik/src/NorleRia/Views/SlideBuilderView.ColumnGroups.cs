/*
 * Builds the template for a column group item: a header row with a visibility checkbox and the
 * group name, stacked above a nested list of the group's rows.
 */
using Microsoft.Maui.Controls;
using NorleRia.ViewModels;

namespace NorleRia.Views;

public partial class SlideBuilderView
{
    private static DataTemplate CreateColumnGroupTemplate()
    {
        // The factory runs each time the template is used, so every item gets its own controls.
        return new DataTemplate(() =>
        {
            var visibleCheckBox = new CheckBox();
            // TwoWay lets ticking the checkbox write back to IsVisible on the bound group.
            visibleCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(SlideColumnGroup.IsVisible), BindingMode.TwoWay));

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(SlideColumnGroup.Name)));

            var rowsView = new CollectionView();
            rowsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(SlideColumnGroup.Rows), BindingMode.TwoWay));

            var header = new HorizontalStackLayout
            {
                Children = { visibleCheckBox, nameLabel }
            };

            return new VerticalStackLayout
            {
                Children = { header, rowsView }
            };
        });
    }
}
