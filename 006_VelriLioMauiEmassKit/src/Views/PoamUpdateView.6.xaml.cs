/*
 * A MAUI content view whose constructor only loads its XAML-declared layout.
 */
using Microsoft.Maui.Graphics;
using Exception = System.Exception;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

public partial class PoamUpdateView : ContentView
{
    public PoamUpdateView()
    {
        // Named elements stay null until this call creates them.
        InitializeComponent();
    }
}
