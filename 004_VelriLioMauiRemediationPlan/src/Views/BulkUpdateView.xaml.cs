/*
 * Code-behind for a MAUI content view whose constructor only loads its XAML-defined layout.
 */
using VelriLio.Maui.RemediationPlan.ViewModels;

namespace VelriLio.Maui.RemediationPlan.Views;

public partial class BulkUpdateView : ContentView
{
    public BulkUpdateView()
    {
        // Builds the child controls declared in the paired XAML markup.
        InitializeComponent();
    }
}
