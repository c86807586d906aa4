/*
 * Code-behind for a MAUI content view whose constructor only builds its XAML-defined layout.
 */
using Microsoft.Maui.Controls;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    public BaselineEditorView()
    {
        InitializeComponent();
    }
}
