/*
 * Builds, on each call, one filter-rule row as a four-column Grid. The row has a column picker, an
 * operator picker, a value entry and a remove button. Every binding except the operator list
 * resolves against whatever binding context the returned Grid receives.
 */
using CommunityToolkit.Mvvm.Input;
using NorleRia.ViewModels;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

public partial class SlideBuilderView : ContentView
{
    private sealed partial class FilterRuleTemplate
    {
        internal object LoadDataTemplate()
        {
            Grid grid = new Grid();
            Picker picker = new Picker();
            Picker picker2 = new Picker();
            Entry entry = new Entry();
            RadButton radButton = new RadButton();
            // The three fixed columns take 240 + 170 + 260 = 670 units. With the 8-unit spacing
            // between four columns (3 × 8 = 24), the button starts after 694 units.
            grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition[4]
            {
                new ColumnDefinition(new GridLength(240.0)),
                new ColumnDefinition(new GridLength(170.0)),
                new ColumnDefinition(new GridLength(260.0)),
                new ColumnDefinition(GridLength.Auto)
            }));
            grid.SetValue(Grid.ColumnSpacingProperty, 8.0);
            picker.SetValue(Grid.ColumnProperty, 0);
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding("Columns"));
            // The two-way index binding writes the user's choice back to ColumnIndex by position
            // in Columns, not by the picked item itself.
            picker.SetBinding(Picker.SelectedIndexProperty, new Binding("ColumnIndex", BindingMode.TwoWay));
            grid.Children.Add(picker);
            picker2.SetValue(Grid.ColumnProperty, 1);
            // The operator labels are assigned directly rather than bound, so every row shares the
            // same static list.
            picker2.SetValue(Picker.ItemsSourceProperty, SlideFilterItem.OperatorLabels);
            picker2.SetBinding(Picker.SelectedIndexProperty, new Binding("OperatorIndex", BindingMode.TwoWay));
            grid.Children.Add(picker2);
            entry.SetValue(Grid.ColumnProperty, 2);
            entry.SetBinding(Entry.TextProperty, new Binding("Value"));
            // When NeedsValue is false, the entry is hidden without clearing its bound Value.
            entry.SetBinding(VisualElement.IsVisibleProperty, new Binding("NeedsValue"));
            entry.SetValue(Entry.PlaceholderProperty, "Value");
            grid.Children.Add(entry);
            radButton.SetValue(Grid.ColumnProperty, 3);
            radButton.SetValue(Button.TextProperty, "\u2715");
            radButton.SetValue(Button.PaddingProperty, new Thickness(8.0, 2.0));
            radButton.SetBinding(Button.CommandProperty, new Binding("RemoveCommand"));
            radButton.SetValue(ToolTipProperties.TextProperty, "Remove this rule");
            grid.Children.Add(radButton);
            return grid;
        }
    }
}
