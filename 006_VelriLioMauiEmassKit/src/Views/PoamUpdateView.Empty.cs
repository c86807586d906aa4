namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
}
