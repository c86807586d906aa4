using Microsoft.Maui.Controls;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
    private sealed partial class dn
    {
    }
}
