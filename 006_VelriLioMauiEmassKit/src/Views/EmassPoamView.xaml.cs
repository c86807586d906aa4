using CommunityToolkit.Mvvm.Messaging;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class EmassPoamView : ContentView
{
    public EmassPoamView()
    {
        InitializeComponent();
        // Set after InitializeComponent so XAML bindings resolve against this view model.
        BindingContext = new EmassPoamViewModel();
    }
}
