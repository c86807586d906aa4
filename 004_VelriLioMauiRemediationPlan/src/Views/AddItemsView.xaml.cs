/*
 * Code-behind for a XAML content view whose markup is compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace VelriLio.Maui.RemediationPlan.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddItemsView : ContentView
{
    public AddItemsView()
    {
        // Builds the controls declared in the paired XAML, so it must run before any of them are
        // accessed.
        InitializeComponent();
    }
}
