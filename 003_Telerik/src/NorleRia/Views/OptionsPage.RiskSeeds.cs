/*
 * Builds the cell layout for each risk-seed grid row, bound to a RiskSeedOption through the row's
 * binding context. Raw severity, likelihood and residual risk appear as labels, and three pickers
 * share the seed's Levels list as their choices, each writing the chosen level back to its own
 * property.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using NorleRia.ViewModels;

namespace NorleRia.Views;

public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
    /// <summary>Row template for the risk-seed grid: the raw scan severity, editable severity/relevance/impact pickers fed from the seed's levels, and the derived likelihood and residual risk.</summary>
    private static DataTemplate CreateRiskSeedRowTemplate() => new(() =>
    {
        // Six equal Star columns split the row width evenly, and the column index passed to Add
        // places each cell.
        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var rawSeverity = new Label();
        rawSeverity.SetBinding(Label.TextProperty, new Binding(nameof(RiskSeedOption.RawSeverity)));
        row.Add(rawSeverity, 0);

        // One factory builds all three pickers, which differ only in the property their selection
        // binds to.
        row.Add(CreateRiskSeedPicker(nameof(RiskSeedOption.Severity)), 1);
        row.Add(CreateRiskSeedPicker(nameof(RiskSeedOption.RelevanceOfThreat)), 2);
        row.Add(CreateRiskSeedPicker(nameof(RiskSeedOption.Impact)), 3);

        // Likelihood and residual risk are display-only labels with no editing control.
        var likelihood = new Label();
        likelihood.SetBinding(Label.TextProperty, new Binding(nameof(RiskSeedOption.Likelihood)));
        row.Add(likelihood, 4);

        var residualRisk = new Label();
        residualRisk.SetBinding(Label.TextProperty, new Binding(nameof(RiskSeedOption.ResidualRisk)));
        row.Add(residualRisk, 5);

        return row;
    });

    /// <summary>Picker over the seed's <see cref="RiskSeedOption.Levels"/> whose selection is written back to <paramref name="selectedPath"/>.</summary>
    private static Picker CreateRiskSeedPicker(string selectedPath)
    {
        var picker = new Picker();
        picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(RiskSeedOption.Levels)));
        // TwoWay lets a picked level flow back into the named property, not just be shown.
        picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath, BindingMode.TwoWay));
        return picker;
    }
}
