/*
 * Loads the view's XAML layout, then binds it to a view model obtained from ToolServices.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class TrExportView : ContentView
{
    public TrExportView()
    {
        InitializeComponent();
        // Bindings declared in the XAML take their values from this view model once it becomes the
        // BindingContext.
        BindingContext = ToolServices.GetRequired<TrExportViewModel>();
    }
}
