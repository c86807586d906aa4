/*
 * Code-behind for a ports tab where re-picking the current baseline refreshes the ports list and
 * picking another runs the shared select command.
 */
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselinePortsTab : ContentView
{
    public BaselinePortsTab()
    {
        InitializeComponent();
        PortsPicker.SelectedIndexChanged += (_, e) =>
        {
            // Nothing happens unless the context is the page view model with a baseline selected
            // and the picker holds a baseline.
            if (BindingContext is BaselinePageViewModel { SelectedBaseline: Models.Baseline b } && PortsPicker.SelectedItem is Models.Baseline picked)
            {
                // Matching is by Id, so a different instance with the same Id counts as current.
                if (b.Id == picked.Id && TelerikPortsList != null)
                    _ = TelerikPortsList.RefreshDataAsync(CancellationToken.None);
                else if (b.Id != picked.Id && BaselineCommands.SelectBaselineCommand?.CanExecute(picked) == true)
                    BaselineCommands.SelectBaselineCommand.Execute(picked);
            }
        };
    }
}
