using Microsoft.Maui.Controls;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
    /// <summary>
    /// Code-behind only loads the XAML; the view's logic lives in the bound view model.
    /// </summary>
    public PoamUpdateView()
    {
        // Builds the XAML-declared controls; must run before any named element is accessed.
        this.InitializeComponent();
    }
}
