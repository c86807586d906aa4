/*
 * Builds two overlay views in code: editable fields for the row open in the drawer, and a plugin
 * picker. None of the bindings has a source, so each control resolves its path against the
 * BindingContext it inherits, using paths named after CoveragePaneViewModel members.
 */
using NorleRia.ViewModels;

namespace NorleRia.Views;

public partial class CoveragePane : ContentView
{
    // Editable fields of the row shown in the drawer.
    private View BuildDrawerFields()
    {
        var identifiedBy = new Entry();
        // The dotted path runs through DrawerRow, so TwoWay writes each edit into the matching
        // property of the current DrawerRow object, not onto the view model itself.
        identifiedBy.SetBinding(Entry.TextProperty,
            new Binding($"{nameof(CoveragePaneViewModel.DrawerRow)}.IdentifiedBy", BindingMode.TwoWay));

        var severity = new Entry();
        severity.SetBinding(Entry.TextProperty,
            new Binding($"{nameof(CoveragePaneViewModel.DrawerRow)}.Severity", BindingMode.TwoWay));

        var pluginName = new Entry();
        pluginName.SetBinding(Entry.TextProperty,
            new Binding($"{nameof(CoveragePaneViewModel.DrawerRow)}.PluginName", BindingMode.TwoWay));

        // An Editor is used here instead of an Entry, so the plugin output can span several lines.
        var pluginOutput = new Editor();
        pluginOutput.SetBinding(Editor.TextProperty,
            new Binding($"{nameof(CoveragePaneViewModel.DrawerRow)}.PluginOutput", BindingMode.TwoWay));

        return new VerticalStackLayout
        {
            identifiedBy,
            severity,
            pluginName,
            pluginOutput
        };
    }

    // Plugin picker: title, close, multi-select list and the add action.
    private View BuildPluginPicker()
    {
        var title = new Label();
        title.SetBinding(Label.TextProperty, new Binding(nameof(CoveragePaneViewModel.PickerTitle)));

        var closeButton = new Button { Text = "Close" };
        closeButton.SetBinding(Button.CommandProperty,
            new Binding(nameof(CoveragePaneViewModel.ClosePluginPickerCommand)));

        // With multiple selection, SelectedItems, bound to PluginPickerSelected, can hold several
        // rows at once for the add command.
        var pluginList = new CollectionView { SelectionMode = SelectionMode.Multiple };
        pluginList.SetBinding(SelectableItemsView.SelectedItemsProperty,
            new Binding(nameof(CoveragePaneViewModel.PluginPickerSelected)));
        pluginList.SetBinding(ItemsView.ItemsSourceProperty,
            new Binding(nameof(CoveragePaneViewModel.PluginPickerRows)));

        // Cancel and the header's Close button both bind to ClosePluginPickerCommand, so they run
        // the same command.
        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.SetBinding(Button.CommandProperty,
            new Binding(nameof(CoveragePaneViewModel.ClosePluginPickerCommand)));

        // The caption is bound to AddSelectedText rather than set to a fixed string, so the view
        // model supplies the button's wording.
        var addButton = new Button();
        addButton.SetBinding(Button.TextProperty,
            new Binding(nameof(CoveragePaneViewModel.AddSelectedText)));
        addButton.SetBinding(Button.CommandProperty,
            new Binding(nameof(CoveragePaneViewModel.AddSelectedPluginsCommand)));

        return new VerticalStackLayout
        {
            new HorizontalStackLayout { title, closeButton },
            pluginList,
            new HorizontalStackLayout { cancelButton, addButton }
        };
    }
}
