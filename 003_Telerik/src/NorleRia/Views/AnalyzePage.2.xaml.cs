using Microsoft.Maui.ApplicationModel;

namespace NorleRia.Views;

public partial class AnalyzePage : ContentPage
{
    public AnalyzePage(ViewModels.AnalyzeViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    // Pops the currently-selected tab out into its own window. The busy
    // overlay shows on this page while the new window loads.
    private async void OnPopOutClicked(object sender, EventArgs e)
    {
        // Bails out when there is no selected pane, so the button does nothing rather than opening
        // an empty window.
        if (BindingContext is not ViewModels.AnalyzeViewModel vm || vm.SelectedPane is not { } pane)
            return;
        popoutBusy.IsVisible = true;
        await Task.Delay(50);        // let the busy screen render on the source window
        // The pane leaves the main tab list before a view is built for it, so one pane is never
        // hosted in two windows at once.
        vm.MovePaneOut(pane);
        var detachPage = new ContentPage
        {
            Title = pane.DisplayName,
            Content = pane switch
            {
                ViewModels.CoveragePaneViewModel cv => (View)new CoveragePane { BindingContext = cv },
                var p => new AnalyzePane { BindingContext = p },
            },
        };
        // Dismiss as soon as the content is actually laid out.
        detachPage.Loaded += (_, _) => popoutBusy.IsVisible = false;
        // A fresh view instance is created for the detached window, bound to the same pane view
        // model.
        var window = new Window(detachPage)
        {
            Title = pane.DisplayName,
            Width = 1200,
            Height = 800,
        };
        // Give the pane back to the main view when the window closes.
        window.Destroying += (_, _) =>
            MainThread.BeginInvokeOnMainThread(() => vm.MovePaneIn(pane));
        // When no application is running, no window opens and only the delayed dismissal below
        // clears the overlay.
        Application.Current?.OpenWindow(window);
        // Safety net: dismiss the source-window busy screen even if the
        // detached content never raises Loaded on some platform.
        Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(5), () => popoutBusy.IsVisible = false);
    }
}
