namespace VelriLio.Maui.Baseline.Views;

/// <summary>The Host List tab's host edit drawer; its BindingContext is the editor's HostDrawer.</summary>
public partial class HostDrawerView : ContentView
{
    public HostDrawerView()
    {
        InitializeComponent();
    }
}
