/*
 * MAUI content view whose constructor only builds the layout declared in its paired XAML.
 */
using VelriLio.Maui.EmassKit.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace VelriLio.Maui.EmassKit.Views;

public partial class TrExportView : ContentView
{
    public TrExportView()
    {
        InitializeComponent();
    }
}
