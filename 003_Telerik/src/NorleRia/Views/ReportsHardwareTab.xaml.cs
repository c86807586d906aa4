/*
 * MAUI content view whose constructor only builds its XAML-declared layout.
 */
using Microsoft.Maui.Controls;

namespace NorleRia.Views;

public partial class ReportsHardwareTab : ContentView
{
    public ReportsHardwareTab()
    {
        InitializeComponent();
    }
}
