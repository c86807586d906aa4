using VelriLio.Maui.RemediationPlan.ViewModels;

namespace VelriLio.Maui.RemediationPlan.Views;

public partial class RemediationPlanPage : ContentPage
{
    private readonly RemediationPlanEditorViewModel _vm;
    private bool _autoLoadAttempted;

    public RemediationPlanPage(RemediationPlanEditorViewModel viewModel)
    {
        InitializeComponent();
        _vm = viewModel;
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing runs on every return to this page. The flag limits the auto-load check to
        // the first appearance, even when the variable is unset.
        if (_autoLoadAttempted) return;
        _autoLoadAttempted = true;

        // When REMEDIATIONPLAN_AUTOLOAD is set to plan files (';'-separated), load them on first
        // appearance. Normal runs leave the variable unset.
        var autoLoad = Environment.GetEnvironmentVariable("REMEDIATIONPLAN_AUTOLOAD");
        if (!string.IsNullOrWhiteSpace(autoLoad))
        {
            // The load is started and not awaited, so OnAppearing returns before the plan finishes
            // loading.
            _ = _vm.AutoLoadAsync(autoLoad);
        }
    }
}
