/*
 * Setting AssociatedDataGrid rebuilds the panel through RefreshAsync. RefreshAsync looks up the
 * grid's tracker in GridPersistence and lists the store's profile names under the tracker's
 * LayoutGroupKey, each in a row with Load and Delete buttons. Saving, deleting and changing the
 * grid all end in another RefreshAsync, so the list shows the store as it is after each action.
 */
using Telerik.Maui.Controls;

namespace VelriLio.Maui.DataGridKit.Controls;

/// <summary>
/// Saves the associated grid's layout under a name and loads or deletes the layouts saved for it.
/// Works on grids that have a <see cref="GridPersistence"/> key.
/// </summary>
public class LayoutManagerChooser : ContentView
{
    /// <summary>
    /// The refresh task is discarded, not awaited, because a property-changed callback cannot wait
    /// on it.
    /// </summary>
    public static readonly BindableProperty AssociatedDataGridProperty = BindableProperty.Create(
        nameof(AssociatedDataGrid), typeof(RadDataGrid), typeof(LayoutManagerChooser),
        propertyChanged: (b, _, _) => _ = ((LayoutManagerChooser)b).RefreshAsync());

    private readonly Entry _name = new() { Placeholder = "Enter Layout Name", AutomationId = "LayoutName" };
    private readonly VerticalStackLayout _list = new() { Spacing = 6 };
    private readonly Label _note = new() { FontSize = 12 };

    public LayoutManagerChooser()
    {
        var save = new Button { Text = "Save Layout", AutomationId = "SaveLayout" };
        save.Clicked += async (_, _) => await SaveAsync();
        Content = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { new Label { Text = "Save layout name or load saved layout" }, _name, save, _note, _list }
        };
    }

    public RadDataGrid? AssociatedDataGrid
    {
        get => (RadDataGrid?)GetValue(AssociatedDataGridProperty);
        set => SetValue(AssociatedDataGridProperty, value);
    }

    /// <summary>
    /// Null when no grid is set, or when GridPersistence holds no tracker for it because its key is
    /// empty or unset.
    /// </summary>
    private GridStateTracker? Tracker => AssociatedDataGrid is { } grid ? GridPersistence.GetTracker(grid) : null;

    private async Task SaveAsync()
    {
        // A blank name saves nothing.
        if (Tracker is not { } tracker || string.IsNullOrWhiteSpace(_name.Text))
            return;
        // The name is trimmed before saving, and the entry is cleared only after the save
        // completes.
        await tracker.SaveProfileAsync(_name.Text.Trim());
        _name.Text = string.Empty;
        await RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        // Cleared first so each refresh builds its rows again rather than appending duplicates,
        // including when the grid has no tracker.
        _list.Clear();
        if (Tracker is not { } tracker)
        {
            _note.Text = "This grid does not keep layouts.";
            return;
        }
        var names = await GridPersistence.Store.ListProfilesAsync(tracker.LayoutGroupKey);
        _note.Text = names.Count == 0 ? "No saved layouts yet." : string.Empty;
        foreach (var name in names)
        {
            var load = new Button { Text = "Load", AutomationId = "Load " + name };
            // Each button's handler captures that iteration's own name.
            load.Clicked += async (_, _) => await tracker.ApplyProfileAsync(name);
            var delete = new Button { Text = "Delete", AutomationId = "Delete " + name };
            delete.Clicked += async (_, _) =>
            {
                await GridPersistence.Store.DeleteAsync(tracker.LayoutGroupKey, name);
                await RefreshAsync();
            };
            _list.Add(new HorizontalStackLayout { Spacing = 8, Children = { new Label { Text = name, VerticalOptions = LayoutOptions.Center }, load, delete } });
        }
    }
}
