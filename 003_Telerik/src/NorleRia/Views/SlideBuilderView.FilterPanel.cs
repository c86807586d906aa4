/*
 * Builds the filter panel in code from the view model's Filters collection and rebuilds it
 * entirely, rather than patching individual rows. OnBindingContextChanged hooks the collection and
 * every filter, and OnFiltersCollectionChanged keeps the per-filter hooks matched to adds and
 * removes. Both of these, and a column or operator change, lead to RefreshFilterPanel, which
 * clears the panel and makes one card per filter plus an add link. Each card writes edits back to
 * its SlideFilterItem through event handlers, while the AND/OR picker binds two-way to the view
 * model's shared MatchIndex.
 */
using System.Collections.Specialized;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using NorleRia.ViewModels;

namespace NorleRia.Views;

public partial class SlideBuilderView : ContentView
{
    private void OnBindingContextChanged(object? sender, EventArgs e)
    {
        if (BindingContext is not SlideBuilderViewModel vm) return;
        // Removing before adding keeps exactly one handler attached when the same view model is
        // assigned again; the two loops below do the same for each filter.
        vm.Filters.CollectionChanged -= OnFiltersCollectionChanged;
        vm.Filters.CollectionChanged += OnFiltersCollectionChanged;
        foreach (var f in vm.Filters) f.PropertyChanged -= OnFilterPanelDataChanged;
        foreach (var f in vm.Filters) f.PropertyChanged += OnFilterPanelDataChanged;
        RefreshFilterPanel();
    }

    private SlideBuilderViewModel? Vm => BindingContext as SlideBuilderViewModel;

    private void OnFiltersCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Filters added to the collection get the handler and removed ones lose it, so only
        // current filters can trigger a redraw.
        if (e.NewItems is not null)
            foreach (SlideFilterItem f in e.NewItems) f.PropertyChanged += OnFilterPanelDataChanged;
        if (e.OldItems is not null)
            foreach (SlideFilterItem f in e.OldItems) f.PropertyChanged -= OnFilterPanelDataChanged;
        RefreshFilterPanel();
    }

    /// <summary>
    /// Only column, operator and column-list changes redraw; Value does not, so
    /// typing in the value box keeps its Entry and focus.
    /// </summary>
    private void OnFilterPanelDataChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(SlideFilterItem.ColumnIndex)
            or nameof(SlideFilterItem.OperatorIndex)
            or nameof(SlideFilterItem.Columns))
            RefreshFilterPanel();
    }

    private void RefreshFilterPanel()
    {
        // Clearing comes before the null check, so a missing view model leaves the panel empty.
        FilterPanel.Children.Clear();
        var vm = Vm;
        if (vm is null) return;

        foreach (var filter in vm.Filters)
            FilterPanel.Children.Add(CreateFilterRow(filter));

        var addLabel = new Label { Text = "+ Add Filter", TextColor = Colors.CornflowerBlue, FontSize = 14 };
        // A tap runs AddFilterCommand; the resulting collection change redraws the panel through
        // OnFiltersCollectionChanged.
        var addTap = new TapGestureRecognizer { Command = vm.AddFilterCommand };
        addLabel.GestureRecognizers.Add(addTap);
        // Added after the cards so the link always sits at the bottom.
        FilterPanel.Add(addLabel);
    }

    private View CreateFilterRow(SlideFilterItem filter)
    {
        var card = new Border
        {
            Stroke = Colors.Gray,
            StrokeThickness = 1,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 4 },
            Padding = new Thickness(8),
            BackgroundColor = Colors.WhiteSmoke
        };

        var grid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } },
            RowSpacing = 6
        };

        // Row 0: column picker + operator picker + remove button
        var columnPicker = new Picker { Title = "Column", ItemsSource = filter.Columns, SelectedIndex = filter.ColumnIndex };
        // Writing ColumnIndex back makes OnFilterPanelDataChanged rebuild every card, so this
        // picker is replaced by a fresh one.
        columnPicker.SelectedIndexChanged += (s, _) => filter.ColumnIndex = columnPicker.SelectedIndex;

        var opPicker = new Picker
        {
            Title = "Operator",
            ItemsSource = SlideFilterItem.OperatorLabels,
            SelectedIndex = filter.OperatorIndex
        };
        opPicker.SelectedIndexChanged += (s, _) => filter.OperatorIndex = opPicker.SelectedIndex;

        var removeBtn = new Button { Text = "✕", Command = filter.RemoveCommand, WidthRequest = 36, HeightRequest = 36, CornerRadius = 18, BackgroundColor = Colors.Red, TextColor = Colors.White, FontAttributes = FontAttributes.Bold, FontSize = 12 };

        var row0 = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 8
        };
        row0.Add(columnPicker);
        row0.Add(opPicker);
        row0.Add(removeBtn);
        // columnPicker stays in the default column 0.
        Grid.SetColumn(opPicker, 1); Grid.SetColumn(removeBtn, 2);
        grid.Add(row0);

        // Row 1: value textbox, shown only when the operator needs a value
        var entry = new Entry { Text = filter.Value, Placeholder = "Value", Keyboard = Keyboard.Default };
        entry.TextChanged += (s, e) => filter.Value = e.NewTextValue;
        // Visibility is read only once here; an operator change rebuilds the card, and the new
        // card picks up the updated NeedsValue.
        entry.IsVisible = filter.NeedsValue;
        grid.Add(entry);
        Grid.SetRow(entry, 1);

        // Row 2: AND/OR toggle
        // The rules combine all one way, so every card's toggle shows and sets the one MatchIndex.
        var andOrPicker = new Picker { Title = "AND / OR", ItemsSource = SlideBuilderViewModel.MatchModes };
        // Vm is not null here because RefreshFilterPanel returns before building rows when it is.
        andOrPicker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(SlideBuilderViewModel.MatchIndex), BindingMode.TwoWay, source: Vm));
        grid.Add(andOrPicker);
        Grid.SetRow(andOrPicker, 2);

        card.Content = grid;
        return card;
    }
}
