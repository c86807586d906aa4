/*
 * Keeps the view's layout responsive: the constructor subscribes to binding-context, panel size,
 * panel handler and picker size changes, builds the rows panel from a resource template if one
 * exists, and every one of these events runs ApplyResponsiveState. When the binding context is a
 * TrExportViewModel, EnsureFindingKeysAsync is called first.
 */
using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
    private static readonly double[] ResponsiveBreakpoints = [960d, 720d, 540d];

    public PoamUpdateView()
    {
        InitializeComponent();
        BindingContextChanged += OnBindingContextChanged;

        PanelHost.SizeChanged               += OnPanelHostSizeChanged;
        PanelHost.HandlerChanged            += OnPanelHostHandlerChanged;
        KeyPicker.SizeChanged               += OnKeyPickerSizeChanged;

        // The template is optional; without a DataTemplate under this key the rows panel is not
        // built from it.
        if (Resources.TryGetValue("ResponsiveRowsTemplate", out object? rowsTemplateObj)
            && rowsTemplateObj is DataTemplate template)
        {
            BuildRowsPanelFromTemplate(template);
        }

        // Applies the layout once at construction, before any size event fires.
        ApplyResponsiveState();
    }

    private void OnBindingContextChanged(object? sender, EventArgs e)
    {
        if (BindingContext is TrExportViewModel vm)
        {
            // The returned task is not awaited, so the layout update below runs without waiting
            // for it.
            vm.EnsureFindingKeysAsync();
        }
        ApplyResponsiveState();
    }

    private void OnPanelHostSizeChanged(object? sender, EventArgs e) => ApplyResponsiveState();
    private void OnPanelHostHandlerChanged(object? sender, EventArgs e) => ApplyResponsiveState();
    private void OnKeyPickerSizeChanged(object? sender, EventArgs e) => ApplyResponsiveState();

    private void ApplyResponsiveState()
    {
        // Picker width is set before the row layouts.
        ApplyPickerWidth();
        ApplyResponsiveRowLayouts();
    }

    private sealed partial class ResponsiveData
    {
        public ResponsiveData()
        {
        }
    }
}
