/*
 * Declares a MAUI content view whose constructor only builds its XAML-defined layout.
 */
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls;

namespace VelriLio.Maui.EmassKit.Views
{
    public partial class PoamUpdateView : ContentView
    {
        public PoamUpdateView()
        {
            InitializeComponent();
        }
    }
}
