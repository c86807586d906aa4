/*
 * Gives the list view a private nested scope class whose parameterless constructor sets no state.
 */
using Microsoft.Maui.Controls;
using NorleRia.Models;
using VelriLio.Maui.Baseline.Models;

namespace NorleRia.Views;

public partial class SoftwareListView : ContentView
{
    private sealed partial class SoftwareFilterScope
    {
        public SoftwareFilterScope() { }
    }
}
