using System.Diagnostics.CodeAnalysis;
using VelriLio.Maui.EmassKit.Converters;
using VelriLio.Maui.EmassKit.Services;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class DrawerFieldsView : ContentView
{
    DrawerFieldsViewModel? _vm;

    public DrawerFieldsView()
    {
        // Runs before InitializeComponent so DynamicResource colours resolve on first layout.
        EmassKitTheme.EnsureDefaults();

        InitializeComponent();

        // Subscribe to focus-request broadcasts whenever the BindingContext lands
        // on / swaps to a DrawerFieldsViewModel.
        BindingContextChanged += (_, __) =>
        {
            if (_vm is not null)
                _vm.FocusRequested -= OnFocusRequested;
            _vm = BindingContext as DrawerFieldsViewModel;
            if (_vm is not null)
                _vm.FocusRequested += OnFocusRequested;
        };
    }

    // Scrolls the tile of the first focused, visible field to the top of the viewport.
    void OnFocusRequested(object? sender, EventArgs e)
    {
        // Focus requests raised with no bound view model are ignored.
        if (_vm is null) return;
        Dispatcher.Dispatch(async () =>
        {
            // Re-checked because the BindingContext may have changed between raising the event and
            // this dispatched callback running.
            if (_vm is null) return;
            // Index i addresses both Fields and FieldsFlex.Children, so this relies on
            // BindableLayout creating exactly one child per field in the same order; the bound on
            // both counts covers a layout still catching up.
            for (int i = 0; i < _vm.Fields.Count && i < FieldsFlex.Children.Count; i++)
            {
                var f = _vm.Fields[i];
                if (f is null || !f.IsFocused || !f.IsVisible) continue;
                if (FieldsFlex.Children[i] is not View tile) continue;
                try { await FieldsScroll.ScrollToAsync(tile, ScrollToPosition.Start, animated: true); }
                catch { /* element tree mid-rebuild — drop this request */ }
                break;
            }
        });
    }

    // WidthRequest = parent_width - ScrollBarAllowance, not parent_width, to keep
    // the FlexLayout's right edge fully inside the ScrollView's content area.
    const double ScrollBarAllowance = 24d;

    // As the available ScrollView width changes, publish the measured width to
    // FieldsFlex so the IsWide/Basis converter can size each tile against the
    // actual viewport.
    void OnFieldsScrollSizeChanged(object? sender, EventArgs e)
    {
        var measured = FieldsScroll.Width - ScrollBarAllowance;
        // The 0.5 tolerance stops sub-pixel width changes from re-setting WidthRequest and
        // triggering another layout pass; e.g. 400 wide gives 376.
        if (measured > 0 && Math.Abs(FieldsFlex.WidthRequest - measured) > 0.5)
            FieldsFlex.WidthRequest = measured;
    }
}
