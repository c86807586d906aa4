using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
    /// <summary>
    /// Row template for a correction proposal: a check box that selects the
    /// proposal and is only enabled when the proposal can be applied.
    /// </summary>
    private static DataTemplate CreateCorrectionProposalTemplate() =>
        new DataTemplate(() =>
        {
            var checkBox = new CheckBox();
            // TwoWay so ticking the box writes IsSelected back to the proposal, and a change made
            // in code to IsSelected updates the box.
            checkBox.SetBinding(
                CheckBox.IsCheckedProperty,
                new Binding(nameof(CorrectionProposal.IsSelected), BindingMode.TwoWay));
            // OneWay because CanApply is only read here; the box cannot change whether a proposal
            // applies.
            checkBox.SetBinding(
                VisualElement.IsEnabledProperty,
                new Binding(nameof(CorrectionProposal.CanApply), BindingMode.OneWay));
            return checkBox;
        });
}
