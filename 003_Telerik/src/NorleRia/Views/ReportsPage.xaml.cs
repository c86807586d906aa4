using NorleRia.ViewModels;
using NorleRia.Tours;
using VelriLio.Maui.DataGridKit.Controls;

namespace NorleRia.Views;

public partial class ReportsPage : ContentPage
{
    public ReportsPage(ReportsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;

        // Tab-deferred rendering via the DataGridKit DeferredTabs controller:
        // a tab's content view is only constructed the first time its tab is
        // reached (either by the user or programmatically by the tour).
        DeferredTabs.Apply(reportTabs);

        // The header is compared with the XAML text exactly and case-sensitively, so renaming the
        // Report Builder tab there without changing this string keeps the preview off on every
        // tab.
        void syncPreview()
        {
            // Live preview tree runs only while the Report Builder tab is
            // visible; every other tab pays nothing for the builder.
            if (reportBuilder.BindingContext is ReportBuilderViewModel vm)
                vm.SetPreviewVisible(reportTabs.SelectedItem?.HeaderText == "Report Builder");
        }
        reportTabs.SelectionChanged += (_, _) => syncPreview();
        // The builder gets its view model when it loads, so the first open's shown tab counts too.
        reportBuilder.BindingContextChanged += (_, _) => syncPreview();

        RegisterWalkthroughActions();
    }

    /// <summary>
    /// Actions the code-defined walkthrough fires, each a named delegate.
    /// </summary>
    private void RegisterWalkthroughActions()
    {
        // Flip the Reports page's RadTabView to the named tab.
        TourServices.RegisterAction("reports.showTab", header =>
        {
            // Matched case-insensitively, unlike the preview check above. An unknown header leaves
            // the current tab selected.
            var target = reportTabs.Items.FirstOrDefault(
                i => string.Equals(i.HeaderText, header, StringComparison.OrdinalIgnoreCase));
            if (target is not null) reportTabs.SelectedItem = target;
        });

        // The host is resolved on every call rather than captured here, so if it is unavailable or
        // not registered, each poamUpdate action quietly does nothing.
        static NessviewerTourHost? host()
            => IPlatformApplication.Current?.Services.GetService<NessviewerTourHost>();

        TourServices.RegisterAction("poamUpdate.useSample",
            async _ => { var h = host(); if (h is not null) await h.UseSampleUpdateAsync(); });
        TourServices.RegisterAction("poamUpdate.openAdd",
            async s => { var h = host(); if (h is not null) await h.OpenAddFindingsAsync(s); });
        TourServices.RegisterAction("poamUpdate.confirmAdd",
            async _ => { var h = host(); if (h is not null) await h.ConfirmAddFindingsAsync(); });
        TourServices.RegisterAction("poamUpdate.openClose",
            async _ => { var h = host(); if (h is not null) await h.OpenClosePickerAsync(); });
        TourServices.RegisterAction("poamUpdate.cancelPicker",
            _ => host()?.CancelPoamPicker());
        TourServices.RegisterAction("poamUpdate.openCorrections",
            async _ => { var h = host(); if (h is not null) await h.OpenCorrectionsAsync(); });
        TourServices.RegisterAction("poamUpdate.closeCorrections",
            _ => host()?.CloseCorrections());
    }
}
