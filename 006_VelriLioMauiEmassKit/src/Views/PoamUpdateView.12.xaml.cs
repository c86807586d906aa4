/*
 * Keeps a view's chip buttons in step with a bulk-edit view model, and collapses or expands groups
 * from header clicks. When the binding context becomes a TrExportViewModel, the view subscribes to
 * its property changes and refreshes the chips whenever a bulk selection changes.
 */
using System;
using Microsoft.Maui.Controls;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
    public PoamUpdateView()
    {
        InitializeComponent();
    }

    private void OnBindingContextChanged(object? sender, EventArgs e)
    {
        if (BindingContext is ViewModels.TrExportViewModel vm)
        {
            vm.PropertyChanged += (_, ev) =>
            {
                // Only these three bulk selections trigger a refresh; any other property change is
                // ignored.
                if (ev.PropertyName is nameof(ViewModels.TrExportViewModel.SelectedPlannedCompletionForBulk)
                    or nameof(ViewModels.TrExportViewModel.SelectedSourceForBulk)
                    or nameof(ViewModels.TrExportViewModel.SelectedAuthorityForBulk))
                {
                    RefreshChipSelection();
                }
            };
        }
    }

    private void RefreshChipSelection()
    {
        // Six chips form three present/absent-style pairs, one pair per bulk setting.
        DualChipHelper.SelectChip(PcPresentBtn,     DualChipHint.PlannedCompletionPresent);
        DualChipHelper.SelectChip(PcAbsentBtn,      DualChipHint.PlannedCompletionAbsent);
        DualChipHelper.SelectChip(SrcPluginBtn,     DualChipHint.SourceWasPlugin);
        DualChipHelper.SelectChip(SrcCommandLineBtn,DualChipHint.SourceWasCommandLine);
        DualChipHelper.SelectChip(AuthConfirmedBtn, DualChipHint.AuthorityConfirmed);
        DualChipHelper.SelectChip(AuthDeclaredBtn,  DualChipHint.AuthorityDeclared);
    }

    private void OnSectionHeaderClicked(object? sender, EventArgs e)
    {
        // Clicks that do not come from a Border bound to a PoamBulkGroup are ignored.
        if (sender is not Border border) return;
        if (border.BindingContext is not ViewModels.PoamBulkGroup group) return;
        group.IsCollapsed = !group.IsCollapsed;
    }
}
