using Telerik.Maui.Controls;

namespace VelriLio.Maui.DataGridKit.Controls;

/// <summary>
/// Shows a chooser over the grid's page in a <see cref="DialogOverlay"/>, with its action buttons
/// and a Close button under it.
/// </summary>
internal static class ChooserPopup
{
    /// <summary>Completes when the chooser is closed.</summary>
    public static Task ShowAsync(View content, RadDataGrid grid, string title, params ChooserPopupAction[] actions)
    {
        // The overlay sits in the nearest Grid layout around the grid, spanning all of it.
        Element? host = grid.Parent;
        while (host is not null and not Grid)
            host = host.Parent;
        if (host is not Grid layout)
            throw new InvalidOperationException("The grid is not inside a Grid layout to show the chooser over.");

        var done = new TaskCompletionSource();
        var buttons = new HorizontalStackLayout { Spacing = 8, Margin = new Thickness(0, 8, 0, 0) };
        foreach (var action in actions)
        {
            var button = new Button { Text = action.Label };
            button.Clicked += (_, _) => action.Handler();
            buttons.Add(button);
        }
        var overlay = new DialogOverlay
        {
            Title = title,
            SizeKey = "DataGridKit.Chooser",
            DefaultWidth = 420,
            DefaultHeight = 520,
            DialogContent = new Grid
            {
                RowDefinitions = { new(GridLength.Star), new(GridLength.Auto) },
                Children = { new ScrollView { Content = content } }
            }
        };
        ((Grid)overlay.DialogContent).Add(buttons, 0, 1);
        var close = new Button { Text = "Close" };
        buttons.Add(close);
        close.Clicked += (_, _) => overlay.IsOpen = false;
        overlay.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(DialogOverlay.IsOpen) || overlay.IsOpen)
                return;
            layout.Remove(overlay);
            done.TrySetResult();
        };

        if (layout.RowDefinitions.Count > 1)
            Grid.SetRowSpan(overlay, layout.RowDefinitions.Count);
        if (layout.ColumnDefinitions.Count > 1)
            Grid.SetColumnSpan(overlay, layout.ColumnDefinitions.Count);
        layout.Add(overlay);
        overlay.IsOpen = true;
        return done.Task;
    }
}
