namespace NorleRia.Views;

/// <summary>One detail-drawer tab: the fields of a <see cref="ViewModels.DrawerTabViewModel"/> and their chooser.</summary>
public partial class DrawerTabView : ContentView
{
    public DrawerTabView()
    {
        InitializeComponent();
    }
}
