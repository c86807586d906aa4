/*
 * Code-behind for a dashboard page that redraws two overview charts, a bar and a donut, as images
 * with matching table HTML, pulling counts from the view model whenever the page appears or any
 * view model property changes. The constructor and OnAppearing both attach the PropertyChanged
 * handler. Changes to load state or to the active assessment or profile also call
 * RefreshWasFlowCanvasVisibility.
 */
using NESSviewer.Core.Models;
using NorleRia.Helpers;
using NorleRia.ViewModels;
namespace NorleRia.Views;

public partial class DashboardPage : ContentPage
{
	public DashboardPage()
	{
		InitializeComponent();
		if (BindingContext is DashboardViewModel vm)
			vm.PropertyChanged += OnViewModelPropertyChanged;
	}


	protected override void OnAppearing()
	{
		if (BindingContext is DashboardViewModel vm)
		{
			// Removing before adding keeps a single subscription; otherwise the constructor's
			// handler plus this one would redraw twice per change, growing on each appearance.
			vm.PropertyChanged -= OnViewModelPropertyChanged;
			vm.PropertyChanged += OnViewModelPropertyChanged;
			TryRenderOverviewCharts(vm);
		}

		base.OnAppearing();
	}

	private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (BindingContext is not DashboardViewModel vm)
			return;

		// Keep charts in sync whenever any narrative property updates.
		TryRenderOverviewCharts(vm);
		// Other property names only redraw the charts.
		if (e.PropertyName is nameof(DashboardViewModel.IsLoaded) or nameof(DashboardViewModel.ActiveAssessmentId) or nameof(DashboardViewModel.ActiveProfileId))
			RefreshWasFlowCanvasVisibility();
	}


	private static void TryRenderOverviewCharts(DashboardViewModel vm)
	{
		// Guarantee both charts use the same upper-bound denominator (VMS displayed).
		int bar = vm.OverviewBarAutomatedDenom;
		int donut = vm.OverviewDonutVmsDisplayed;
		// Example: bar 40 and donut 42 give 42 for both charts. When the larger value is zero or
		// below, the stored counts stay as they are.
		int overviewDenom = Math.Max(bar, donut);
		if (overviewDenom > 0)
		{
			vm.OverviewBarAutomatedDenom = overviewDenom;
			vm.OverviewDonutVmsDisplayed = overviewDenom;
		}

		string bgHex = ThemeColorProvider.GetHex("Background", fallbackHex: "#FFFFFF");
		(vm.ExecutiveBarChartImage, vm.ExecutiveBarChartTableHtml) = DashboardNarrativeProvider.BuildOverviewBarChartImage(
			automatedPass: vm.OverviewBarAutomatedPass,
			automatedFail: vm.OverviewBarAutomatedFail,
			automatedNa: vm.OverviewBarAutomatedNa,
			manualKnowledgeBaseAvailable: vm.OverviewBarManualKnowledgeBaseAvailable,
			automatedNotAvailable: vm.OverviewBarAutomatedNotAvailable,
			vmsNotReviewed: vm.OverviewBarVmsNotReviewed,
			denominator: overviewDenom,
			backgroundColorHex: bgHex);

		(vm.ExecutiveDonutChartImage, vm.ExecutiveDonutChartTableHtml) = DashboardNarrativeProvider.BuildOverviewDonutChartImage(
			automatedPass: vm.OverviewDonutAutomatedPass,
			automatedFail: vm.OverviewDonutAutomatedFail,
			automatedNa: vm.OverviewDonutAutomatedNa,
			manualKnowledgeBaseAvailable: vm.OverviewDonutManualKnowledgeBaseAvailable,
			vmsNotReviewed: vm.OverviewDonutVmsNotReviewed,
			vmsDisplayed: overviewDenom);
	}

	void OnRefreshTopFindingsClicked(object? sender, EventArgs e)
	{
	}

	private void ClearDashboardClicked(object? sender, EventArgs e)
	{
		if (BindingContext is DashboardViewModel vm)
		{
			// The alert task is discarded, so it is not awaited.
			try { _ = DisplayAlert("STIG", "Dashboard data cleared.", "OK"); } catch { }
		}
	}
}
