/*
 * Builds two code-only panels for the software list view: an editor for the selected entry and a
 * bulk update panel. Every binding path resolves against the view's inherited BindingContext, so
 * that context must expose SelectedEntry, SoftwareLocationOptions, the three entry commands,
 * BulkUpdate and BulkUpdateOpen. Two-way bindings through SelectedEntry write edits straight into
 * the current entry, and replacing SelectedEntry repoints every field at once.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics;
using NorleRia.Models;
using NorleRia.Services;
using NorleRia.ViewModels;
using VelriLio.Maui.Baseline.Views;

namespace NorleRia.Views;

public partial class SoftwareListView : ContentView
{
    /// <summary>
    /// The controls have no captions, so the Children order at the end of this method is the only
    /// layout and the order a user sees.
    /// </summary>
    private View BuildSelectedEntryDetails()
    {
        var endOfLifePicker = new DatePicker();
        endOfLifePicker.SetBinding(DatePicker.DateProperty, new Binding("SelectedEntry.EndOfLifeDate", BindingMode.TwoWay));

        var criticalCheckBox = new CheckBox();
        criticalCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("SelectedEntry.Critical", BindingMode.TwoWay));

        var locationPicker = new Picker();
        // Options come from the view model, and the two-way SelectedItem writes the chosen item
        // into Location, so a Location value shows as selected only if it is in that option list.
        locationPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("SoftwareLocationOptions"));
        locationPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedEntry.Location", BindingMode.TwoWay));

        var purposeEditor = new Editor();
        purposeEditor.SetBinding(Editor.TextProperty, new Binding("SelectedEntry.Purpose", BindingMode.TwoWay));

        var identifiedByScanCheckBox = new CheckBox();
        identifiedByScanCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("SelectedEntry.IdentifiedByScan", BindingMode.TwoWay));

        var hostnamesLabel = new Label();
        // Default mode for Label text is one way, so host names are read-only here.
        hostnamesLabel.SetBinding(Label.TextProperty, new Binding("SelectedEntry.HostnamesDisplay"));

        var dateAddedPicker = new DatePicker();
        dateAddedPicker.SetBinding(DatePicker.DateProperty, new Binding("SelectedEntry.DateAdded", BindingMode.TwoWay));

        var dateRemovedPicker = new DatePicker();
        dateRemovedPicker.SetBinding(DatePicker.DateProperty, new Binding("SelectedEntry.DateRemoved", BindingMode.TwoWay));

        var markRemovedButton = new Button { Text = "Mark removed" };
        // No CommandParameter is set on any of the three buttons, so each command gets null and
        // must work from the view model's own state.
        markRemovedButton.SetBinding(Button.CommandProperty, new Binding("MarkRemovedCommand"));

        var restoreButton = new Button { Text = "Restore" };
        restoreButton.SetBinding(Button.CommandProperty, new Binding("RestoreSelectedCommand"));

        var deleteButton = new Button { Text = "Delete" };
        deleteButton.SetBinding(Button.CommandProperty, new Binding("DeleteSelectedCommand"));

        return new VerticalStackLayout
        {
            Children =
            {
                endOfLifePicker,
                criticalCheckBox,
                locationPicker,
                purposeEditor,
                identifiedByScanCheckBox,
                hostnamesLabel,
                dateAddedPicker,
                dateRemovedPicker,
                markRemovedButton,
                restoreButton,
                deleteButton
            }
        };
    }

    private View BuildBulkUpdatePanel()
    {
        // The title and cancel bindings use the full BulkUpdate path because they stay on the
        // outer context, unlike the hosted view.
        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, new Binding("BulkUpdate.Title"));

        var bulkUpdateHost = new ContentView { Content = new ListBulkUpdateView() };
        // The host takes the BulkUpdate object as its own BindingContext, so bindings set on its
        // content resolve against BulkUpdate, not this view's model. One way: written back, the
        // host's context never took the BulkUpdate the view model set.
        bulkUpdateHost.SetBinding(BindingContextProperty, new Binding("BulkUpdate", BindingMode.OneWay));

        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.SetBinding(Button.CommandProperty, new Binding("BulkUpdate.CancelCommand"));

        var panel = new VerticalStackLayout
        {
            Children = { titleLabel, bulkUpdateHost, cancelButton }
        };
        // The whole panel follows BulkUpdateOpen, so it is hidden whenever that flag is false,
        // whatever BulkUpdate holds.
        panel.SetBinding(IsVisibleProperty, new Binding("BulkUpdateOpen"));
        return panel;
    }
}
