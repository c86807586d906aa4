/*
 * Puts the bound view model's drawer text on the clipboard when the copy button is clicked, then
 * shows "Copied" on the button for 1.2 seconds.
 */
using System;
using VelriLio.Maui.RemediationPlan.Converters;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace VelriLio.Maui.RemediationPlan.Views
{
    public partial class ItemDrawerView : ContentView
    {
        public ItemDrawerView()
        {
            InitializeComponent();
        }

        private async void OnCopyClicked(object? sender, EventArgs e)
        {
            // Without an ItemDrawerViewModel as binding context, the click does nothing.
            if (BindingContext is not ItemDrawerViewModel vm) return;

            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(vm.BuildDrawerText());
            copyButton.Text = "Copied";
            // The label resets after the delay.
            await System.Threading.Tasks.Task.Delay(1200);
            copyButton.Text = "Copy";
        }
    }
}
