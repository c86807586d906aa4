/*
 * A reusable MAUI view whose constructor only builds its layout from compiled XAML.
 */
using System.Text.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BaselineEditorView : ContentView
{
    public BaselineEditorView()
    {
        // Creates the XAML-declared controls; code touching named elements must run after this
        // call.
        InitializeComponent();
    }
}
