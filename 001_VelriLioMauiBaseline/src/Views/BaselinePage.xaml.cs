using System.IO;
using Microsoft.Maui.Controls;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselinePage : ContentPage
{
    private bool _autoLoadDone = false;

    public BaselinePage(BaselineEditorViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // One-shot auto-load when the BASELINE_AUTOLOAD env var points at an
        // existing file. No effect when the env var is unset.
        if (_autoLoadDone) return;
        // Set before the checks so a missing or unset path is never retried on later appearances;
        // OnAppearing runs each time the page is shown again.
        _autoLoadDone = true;
        var autoLoad = System.Environment.GetEnvironmentVariable("BASELINE_AUTOLOAD");
        if (!string.IsNullOrEmpty(autoLoad) && File.Exists(autoLoad)
            && BindingContext is BaselineEditorViewModel vm)
        {
            // Fire-and-forget.
            Dispatcher.Dispatch(async () => await vm.OpenFileAsync(autoLoad));
        }
    }
}
