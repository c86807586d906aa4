/*
 * Once loaded, the view ensures its binding context is a PoamReportViewModel, resolving one from
 * EmassKitServices if needed, and runs GenerateAsync once per distinct view model.
 */
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamReportView : ContentView
{
    PoamReportViewModel? _vm;

    public PoamReportView()
    {
        Services.EmassKitTheme.EnsureDefaults();
        InitializeComponent();
        Loaded += OnViewLoaded;
    }

    private async void OnViewLoaded(object? sender, EventArgs e)
    {
        if (BindingContext is not PoamReportViewModel)
            BindingContext = EmassKitServices.GetService<PoamReportViewModel>();

        // Comparing against _vm keeps a repeated Loaded event from regenerating for the same view
        // model.
        if (BindingContext is PoamReportViewModel vm && !ReferenceEquals(vm, _vm))
        {
            _vm = vm;
            await vm.GenerateAsync();
        }
    }
}
